/*
 * Tracks a networked entity's health on the server. Spawning records its position and fills its
 * health, and each S_Damage subtracts the damage, reports the hit to the player script and, once
 * health reaches zero, queues a teleport back with health refilled.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class SERVER_EntityScript : NetworkBehaviour
{
    [HideInInspector] public PLAYER_PlayerScript pls;

    public float maxHealth = 100;
    public readonly SyncVar<float> health = new();
    public ParticleSystem headshotParticles;

    Vector3 spawnPosition;

    public override void OnStartServer()
    {
        spawnPosition = transform.position;
        SetHealth(maxHealth);
    }

    public void SetHealth(float value) => health.Value = value;

    public void S_Damage(float damage, SERVER_EntityScript source)
    {
        SetHealth(health.Value - damage);
        // Passes the hit on as a fraction of max health: 25 damage against a max of 100 gives
        // 0.25.
        pls.TakeDamage(damage / maxHealth);

        // Dead: back to where it spawned, at full health.
        if (health.Value <= 0)
        {
            pls.S_teleportQueue = spawnPosition;
            pls.S_isTeleporting = true;
            SetHealth(maxHealth);
        }
    }

    public void S_SpawnHeadshotParticles() { headshotParticles.Play(); }
}
