/*
 * Nests damageInstance, which pairs the dealing entity with a damage amount; both fields are
 * private and set only by the constructor.
 */
using FishNet.Component.Transforming;
using FishNet.Object.Synchronizing;
using FishNet.Object.Prediction;
using FishNet.Object;
using FishNet.Connection;
using UnityEngine;

public class dlib
{
    public class damageInstance
    {
        SERVER_EntityScript source;
        float damage;
        public damageInstance(SERVER_EntityScript source, float damage)
        {
            this.source = source;
            this.damage = damage;
        }
    }
}
