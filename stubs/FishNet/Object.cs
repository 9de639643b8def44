// Stand-in for FishNet's networked objects: one process is the host, server and local client at once.
using System;
using System.Collections.Generic;
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Timing;
using UnityEngine;

namespace FishNet.Connection
{
    public class NetworkConnection { }
}

namespace FishNet.Object
{
    // RPCs run where they are called: there is no other process to send them to.
    [AttributeUsage(AttributeTargets.Method)] public class ServerRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ObserversRpcAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        internal bool spawned;
        static NetworkManager Manager => InstanceFinder.NetworkManager;

        public NetworkConnection Owner { get; internal set; }
        public bool IsServerStarted => spawned && Manager.ServerManager.Started;
        public bool IsServerInitialized => IsServerStarted;
        public bool IsClientInitialized => spawned && Manager.ClientManager.Started;
        public bool IsOwner => IsClientInitialized && Owner != null && Owner == Manager.ClientManager.Connection;
        public TimeManager TimeManager => Manager.TimeManager;
        public RollbackManager RollbackManager => Manager.RollbackManager;

        public virtual void Awake() { }
        public virtual void OnStartNetwork() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopNetwork() { }
        public virtual void CreateReconcile() { }
    }
}

namespace FishNet.Object.Synchronizing
{
    public delegate void SyncVarChanged<T>(T prev, T next, bool asServer);

    public class SyncVar<T>
    {
        T current;
        public SyncVar() { }
        public SyncVar(T initial) => current = initial;
        public event SyncVarChanged<T> OnChange;

        // In one process every change is made by the server, so asServer is true.
        public T Value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) return;
                var prev = current;
                current = value;
                OnChange?.Invoke(prev, value, true);
            }
        }
    }
}

namespace FishNet.Object.Prediction
{
    [AttributeUsage(AttributeTargets.Method)] public class ReplicateAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ReconcileAttribute : Attribute { }

    // There is no replay in one process: a direct call of a replicate method is the input created
    // during its tick, so Invalid counts as CreatedDuring.
    public enum ReplicateState { Invalid = 0, CreatedDuring = 0, CurrentFuture = 1 }

    public interface IReplicateData : IDisposable
    {
        uint GetTick();
        void SetTick(uint value);
    }
    public interface IReconcileData : IDisposable
    {
        uint GetTick();
        void SetTick(uint value);
    }
}

namespace FishNet.Component.ColliderRollback
{
    public enum RollbackPhysicsType { Physics, Physics2D, All }

    // With no latency in one process the shooter's tick is now, so colliders stay where they are.
    public class RollbackManager
    {
        public void Rollback(PreciseTick tick, RollbackPhysicsType type, bool asOwner) { }
        public void Return() { }
    }
}

// Imported by the game's files, which use nothing from it; a namespace needs a type to exist.
namespace FishNet.Component.Transforming { class Imported { } }
namespace FishNet.Observing { class Imported { } }
namespace GameKit.Dependencies.Utilities { class Imported { } }
