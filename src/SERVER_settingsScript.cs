/*
 * Publishes movement settings as synced values with their defaults, and stores itself in the
 * static Instance on Awake.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class SERVER_settingsScript : NetworkBehaviour
{
    public static SERVER_settingsScript Instance;

    /// <summary>
    /// A mask of 1 selects layer 0 alone.
    /// </summary>
    public readonly SyncVar<LayerMask> sv_groundedLayers = new(1);
    public readonly SyncVar<float> sv_moveSpeed = new(50f);
    public readonly SyncVar<float> sv_gravityMult = new(0.5f);
    public readonly SyncVar<float> sv_groundDrag = new(0.8f);
    public readonly SyncVar<float> sv_aerialDrag = new(0.99f);
    public readonly SyncVar<float> sv_jumpForce = new(8f);

    public override void Awake()
    {
        Instance = this;
    }
}
