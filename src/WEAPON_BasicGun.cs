/*
 * Implements a hitscan gun. A shot goes FireGun → FireBulletRaycast → SingleRaycastOneTarget →
 * ProcessHit. On the server, each shot runs inside a collider rollback to the shooter's tick, and
 * damage is applied only there. Recoil is shared state: a shot kicks spreadLerp, and FixedUpdate
 * decays it and eases spread toward it, which bends the aim of later shots. The server then sends
 * syncBullet_RPC so that other clients draw the tracer and play the shot effects.
 */
using UnityEngine;
using FishNet.Component.ColliderRollback;
using FishNet.Managing;
using FishNet.Object;
using Unity.VisualScripting;
using System;

public class WEAPON_BasicGun : SERVER_WeaponScript
{
    [Unity.VisualScripting.SerializeAttribute]
    [HeaderAttribute("Basic Gun Script")]
    public GameObject bullet;
    public AudioClip SFX_FireClip;
    public float SFX_FireVolume = 0.5f;
    public float inaccuracy;
    public int attackDelayTicks;
    public Vector2 spreadLerp;
    public ParticleSystem PAS_onFire;

    public int wv_maxRange = 50;
    public float wv_damageBody = 10f, wv_damageHead = 15f;

    /// <summary>
    /// Each physics step, the cooldown counts down past zero, spreadLerp shrinks by
    /// wv_recoilControl, and spread moves 2% of the way toward it. Example with spreadLerp (-1,0),
    /// spread (0,0) and control 0.9: spreadLerp becomes (-0.9,0) and spread becomes (-0.018,0).
    /// </summary>
    public virtual void FixedUpdate()
    {
        attackDelayTicks--;
        spreadLerp *= wv_recoilControl;
        spread += 0.02f * (spreadLerp - spread);
    }


    public override void OnStartClient()
    {
        base.OnStartClient();
    }


    /// <summary>
    /// Semi-auto weapons fire only on the press edge, and full-auto weapons fire on every held
    /// evaluation. Both are still gated by the cooldown.
    /// </summary>
    protected override void FireMain()
    {
        if (wv_isFullAuto)
            return;
        FireGun();
    }
    protected override void HeldMain()
    {
        if (!wv_isFullAuto)
            return;
        FireGun();
    }

    public virtual void FireGun()
    {
        // A shot is allowed once the counter is at or below zero. With wv_attackSpeed 5, five
        // FixedUpdate steps must pass before the next shot.
        if (attackDelayTicks > 0)
            return;
        attackDelayTicks = wv_attackSpeed;



        // Rb allows the server to go back in time and check if the shot hit in the past within a certain threshold (250-500 ms). 

        if (base.IsServerInitialized)
        {
            // Rewinds colliders to the shooter's tick so the raycast sees targets where the
            // shooter saw them. Return must follow the raycast to put colliders back.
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

    public Transform tracerPos;
    public void FireBulletRaycast(bool isDuplicate = false)
    {
        CLIENT_PRJ_Bullet Tracer = Instantiate(bullet).GetComponent<CLIENT_PRJ_Bullet>();
        // spread.x is added to pitch and spread.y to yaw, using the player's view rotation.
        Vector3 shootVector = Quaternion.Euler(new Vector3((source.rotation.x) + spread.x, spread.y + source.rotation.y, 0)) * Vector3.forward;

        // First attempt
        Ray ray = new Ray(source._camera.position, shootVector);
        SERVER_EntityScript target = PerformSingleRaycast(ray, out Vector3 hitPoint, out Collider col);

        // The fallback ray starts one unit behind tracerPos and aims at the first hitPoint, with
        // backface hits enabled. The backface flag is reset right after, so that other queries are
        // unaffected.
        if (target == null) // Hack - If table fails, blast a raycast towards 'hitPos' from 'tracerpoint'.
        {
            Physics.queriesHitBackfaces = true;
            Vector3 newDir = Quaternion.LookRotation((hitPoint - tracerPos.position), Vector3.up) * Vector3.forward;
            Ray ray2 = new(tracerPos.position - newDir, newDir) ;
            target = PerformSingleRaycast(ray2, out hitPoint, out col);
            Physics.queriesHitBackfaces = false;
        }

        if(target != null)
        {
            ProcessHit(target, col, hitPoint);
        }

         // Only the server broadcasts the shot; clients simulate it locally for their own visuals.
         if (IsServerInitialized)
            syncBullet_RPC(hitPoint, isDuplicate);

        // The tracer is drawn to hitPoint whether or not an entity was hit.
        Tracer.UpdatePositions(tracerPos.position, hitPoint);
    }

    private SERVER_EntityScript PerformSingleRaycast(Ray ray, out Vector3 hitPosition, out Collider hitCollider)
    {
        return SingleRaycastOneTarget(ray, out hitPosition, out hitCollider);
    }

    private SERVER_EntityScript SingleRaycastOneTarget(Ray ray, out Vector3 hitPosition, out Collider hitCollider)
    {
        Transform srctransform = source.transform;
        // Default end point is at full range from the camera, even when the ray starts elsewhere.
        hitPosition = source._camera.position + ray.direction * wv_maxRange;
        var hits = Physics.RaycastAll(ray, wv_maxRange, CLIENT_ClientManager.Instance.universalMask, QueryTriggerInteraction.Ignore); // This is now an array

        // RaycastAll returns hits in no set order, so they are sorted nearest first. Hits that are
        // not valid are skipped but still move hitPosition, so when nothing is valid, the result
        // is the farthest hit.
        Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));
        foreach (RaycastHit hit in hits)
        {
            hitPosition = hit.point;
            hitCollider = hit.collider;

            if (IsHitValid(hitCollider, srctransform))
            {
                return hitCollider.transform.parent.GetComponent<SERVER_EntityScript>();
            }
        }
        hitCollider = null;
        return null;
    }


    private void ProcessHit(SERVER_EntityScript targetEntity, Collider hitCollider, Vector3 hitPosition)
    {
        // A headshot is decided only by the collider's name. Damage runs only on the server, but
        // particles and hit feedback run wherever the shot is simulated.
        if (hitCollider.transform.name == "HB_head")
        {
            if (IsServerInitialized)
                targetEntity.S_Damage(wv_damageHead, source.escr);
            targetEntity.S_SpawnHeadshotParticles();
        }
        else
        {
            if (IsServerInitialized)
                targetEntity.S_Damage(wv_damageBody, source.escr);
        }
        onHitImmediate(hitPosition);

        
    }

    private bool IsHitValid(Collider hitCollider, Transform sourceTransform)
    {
        // Rejects colliders parented to the shooter and colliders with no parent or whose parent
        // has no SERVER_EntityScript.
        return hitCollider.transform.parent != null && hitCollider.transform.parent != sourceTransform && hitCollider.transform.parent.GetComponent<SERVER_EntityScript>() != null;
    }


    [ObserversRpc] // Now the clients can see bullets like the server. 
    public virtual void syncBullet_RPC(Vector3 hitPos, bool isDupe = false)
    {
               if (base.IsServerInitialized || base.IsOwner) // the server and the owner of the gun already drew this shot. 
            return;
        Instantiate(bullet).GetComponent<CLIENT_PRJ_Bullet>().UpdatePositions(tracerPos.position, hitPos);
        // The server and the owner return above, so only other observers add this vertical-only
        // kick.
        spreadLerp += new Vector2(-wv_spread.y,0f); // If it's anyone else but the client who is firing the gun, sync only vertical recoil
        // Shotgun pellets after the first pass isDupe, so the sound and particles play once per
        // shot.
        if (!isDupe)
        {
          SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume);
          if (PAS_onFire != null) PAS_onFire.Play();
        }
    }
}
