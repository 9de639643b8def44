/*
 * Adds burst fire to the basic gun. FireGun only starts a countdown and fires nothing itself.
 * FixedUpdate then fires a bullet each time the countdown is a multiple of the delay. Example:
 * with burstLength 3 and delay 4, the count starts at 8 and fires at 8, 4 and 0, giving three
 * shots. When burst mode is disabled, a press only resets the cooldown.
 */
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

public class WEAPON_GunAlternateModesScript : WEAPON_BasicGun
{

    public BurstFire burstFireSettings;


     public override void FireGun()
    {
        if (attackDelayTicks > 0)
            return;
        attackDelayTicks = wv_attackSpeed;
        if (burstFireSettings.enabled)
        {
            burstFireSettings.CurrentBurstFireCount = ((burstFireSettings.burstLength - 1) * burstFireSettings.burstDelayBetweenBullets);
        }
    }
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Check if firemode is set to burtmode, if it is, do it! 
        if (burstFireSettings.enabled)
        {
            // Do burst fire code here
            if (burstFireSettings.CurrentBurstFireCount < 0)
                return;
            // The count is decremented down to -1, and the early return above then stops further
            // shots until the next trigger pull.
            if (burstFireSettings.CurrentBurstFireCount % burstFireSettings.burstDelayBetweenBullets == 0)
                fireTheBullet();
            burstFireSettings.CurrentBurstFireCount--;
        }
    }
    /// <summary>
    /// Performs the same steps as the base FireGun for one bullet: rollback, raycast, recoil and
    /// effects, but with no cooldown check.
    /// </summary>
    void fireTheBullet()
    {
 

        if (base.IsServerInitialized)
        {
            RollbackManager.Rollback(source.CurrentPreciseTick, RollbackPhysicsType.All, base.IsOwner);
            // Normal fire
        }

        FireBulletRaycast();

        if (base.IsServerInitialized)
            RollbackManager.Return();

        // Visual recoil
        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);
        SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume);
        if (PAS_onFire != null) PAS_onFire.Play();
    }
}

[System.Serializable]
public class AltMode
{
    public bool enabled;
}


[System.Serializable]
public class BurstFire : AltMode 
{
    public int burstLength, burstDelayBetweenBullets, CurrentBurstFireCount = -1;
}
