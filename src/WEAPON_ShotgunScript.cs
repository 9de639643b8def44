/*
 * Fires bulletCount pellets in a single shot, all inside one collider rollback.
 */
using FishNet.Component.ColliderRollback;
using FishNet.Object;
using Unity.VisualScripting;
using UnityEngine;

public class WEAPON_ShotgunScript : WEAPON_BasicGun
{
    [SerializeAttribute]
    [Header("Shotgun Script")]
    public int bulletCount = 0;
    public override void FireGun()
    {
        if (attackDelayTicks > 0)
            return;
        attackDelayTicks = wv_attackSpeed;

        // Spread offset 
        Vector2 cachedspread = spread;

        if (IsServerInitialized)
            RollbackManager.Rollback(source.CurrentPreciseTick, RollbackPhysicsType.All, base.IsOwner);


        for (int i = 0; i < bulletCount; i++)
        {
            // Each pellet's offset is (r − 0.5) × inaccuracy per axis around the cached spread.
            // This leaves spread set to the last pellet's value.
            spread = cachedspread + new Vector2((source.GetSpreadRand() - .5f) * inaccuracy, (source.GetSpreadRand() - .5f) * inaccuracy); // random offset for each pellet. 
            // Only the first pellet is not a duplicate, so observers play one sound per shot.
            FireBulletRaycast(i != 0); // 'is duplicate' check for bullets by and large. 
        }
        if (IsServerInitialized)
            RollbackManager.Return();

        // This assigns spreadLerp rather than adding to it, so repeated shots reset the kick
        // instead of stacking it.
        spreadLerp = cachedspread + new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);
        SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume);
        if (PAS_onFire != null) PAS_onFire.Play();
    }
}
