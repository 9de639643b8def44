/*
 * Runs the weapon on both the server and the clients. Each mouse button goes through an evalMB
 * method that turns a raw pressed flag into a one-time Fire call on the press and a Held call on
 * every evaluation while the button stays down; subclasses override these hooks. On client start
 * the weapon finds the player it belongs to and stores itself in that player's weapon slot. It
 * also takes that player's audio source, which the hit feedback in onHitImmediate then uses.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Observing;
using UnityEngine;
using Unity.VisualScripting;


public class SERVER_WeaponScript : NetworkBehaviour
{
    /// <summary>
    /// Picks which player field this weapon fills in OnStartClient: 0 sets weapon0 and 1 sets
    /// weapon1, while any other value sets neither.
    /// </summary>
    public readonly SyncVar<int> slot = new();

    /// <summary>
    /// Records whether each button was down at the previous evaluation. OnEnable sets all three to
    /// true, so a button already held when the weapon is enabled gives only Held calls until it is
    /// released and pressed again.
    /// </summary>
    [HideInInspector] public bool m1d, m2d, m3d;
    [HideInInspector] public PLAYER_PlayerScript source;


    // Weapon audio sources 
    public AudioSource SFX_MainAudioSource;
    public AudioClip SFX_GenericHitSound;


    // Universal weapon variables
    public int wv_magazineSize = 30;
    public int wv_attackSpeed = 5;

    public float wv_recoilControl = 0.9f; // on range {0,1}

    public Vector3 pivotPosOnPlayer, pivotRotOnPlayer;
    public bool wv_isFullAuto;
    public Vector2 wv_spread; //first value is horizontal second is vertical
    public Vector2 spread; //this is just the "actual" spread of the weapon

    public override void OnStartClient()
    {
        // The owning client on a client-only instance takes its player from the client manager.
        // The server and all other clients scan every player for the one with the same Owner as
        // this weapon.
        if (base.IsOwner && !base.IsServerInitialized)
        {
            source = CLIENT_ClientManager.Instance.pls;
        }
        else
        {
            PLAYER_PlayerScript[] players = FindObjectsByType<PLAYER_PlayerScript>(FindObjectsSortMode.None);
            foreach (PLAYER_PlayerScript player in players)
            {
                if (player.Owner != base.Owner)
                    continue;
                if (base.IsOwner && !base.IsServerInitialized) // crucial for collider rollback to not mess up with the locals
                    CLIENT_ClientManager.Instance.pls.UpdateWeaponTransform(this);
                source = player;
            }
        }
        source.UpdateWeaponTransform(this);
        // Registers this weapon on its player under the slot index.
        switch (slot.Value)
        {
            case 0: source.weapon0 = this;
                break;
            case 1: source.weapon1 = this;
                break;
        }
        // Replaces any inspector-assigned audio source with the player's child object named
        // "SFX_AudioSource".
        SFX_MainAudioSource = source.transform.Find("SFX_AudioSource").GetComponent<AudioSource>();

    } 
    private void OnEnable()
    {
        m1d = m2d = m3d = true;
    }

    // MOUSE BUTTON 1
    public void evalMB0(bool state)
    {
        // Trace: false, true, true gives FireMain plus HeldMain on the first true and only
        // HeldMain on the second.
        if (!state)
        {
            m1d = false;
            return;
        }
        if (!m1d)
            FireMain();
        HeldMain();
        m1d = true;
    }
    protected virtual void FireMain() { }
    protected virtual void HeldMain() { }

    // MOUSE BUTTON 2
    public void evalMB1(bool state)
    {
        if (!state)
        {
            m2d = false;
            return;
        }
        if (!m2d)
            FireSec();
        HeldSec();
        m2d = true;
    }
    protected virtual void FireSec() { }
    protected virtual void HeldSec() { }

    //MOUSE BUTTON 3
    public void evalMB2(bool state)
    {
        if (!state)
        {
            m3d = false;
            return;
        }
        if (!m3d)
            FireThird();
        HeldThird();
        m3d = true;
    }
    protected virtual void FireThird() { }
    protected virtual void HeldThird() { }

    // Called immediatly after hitting a target.

    protected virtual void onHitImmediate(Vector3 hitPoint)
    {
        // Shows a hit marker and plays the generic hit sound at volume 0.1 wherever the hit is
        // computed, which can be before any server check.
        CLIENT_HitMarkerScript.Instance.TriggerHitMarkerBasic(); 
        SFX_MainAudioSource.PlayOneShot(SFX_GenericHitSound, 0.1f); // simple hit confirmation
     }
    // Called after the server validates the hit,
    protected virtual void onHitValidated(Vector3 hitPoint) { }
}
