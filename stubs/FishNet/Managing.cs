// Stand-in for FishNet's managers and transports: one process is the host, server and local client at once.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Managing.Transporting;
using FishNet.Object;
using FishNet.Transporting;
using Unity.Networking.Transport.Relay;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static Managing.NetworkManager NetworkManager;
        public static ServerManager ServerManager => NetworkManager.ServerManager;
    }
}

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        // What the scene's player spawner holds: the prefab spawned for each connection, at the next spawn point.
        public GameObject playerPrefab;
        public List<Transform> spawnPoints = new();

        public ServerManager ServerManager { get; private set; }
        public ClientManager ClientManager { get; private set; }
        public TimeManager TimeManager { get; private set; }
        public RollbackManager RollbackManager { get; private set; }
        public TransportManager TransportManager { get; private set; }

        void Awake()
        {
            InstanceFinder.NetworkManager = this;
            ServerManager = new ServerManager(this);
            ClientManager = new ClientManager(this);
            TimeManager = new TimeManager();
            RollbackManager = new RollbackManager();
            TransportManager = new TransportManager(this);
            PlayerLoop.AfterFixedUpdate += () => { if (ServerManager.Started || ClientManager.Started) TimeManager.RunTick(); };
        }
    }
}

namespace FishNet.Managing.Server
{
    public class ServerManager
    {
        readonly NetworkManager manager;
        readonly List<NetworkBehaviour> spawned = new();
        int nextSpawnPoint;
        internal ServerManager(NetworkManager manager) => this.manager = manager;
        public bool Started { get; private set; }
        internal IEnumerable<NetworkBehaviour> Spawned => spawned.Where(b => b != null).ToList();

        // Starts the server and spawns the scene's network objects.
        public bool StartConnection()
        {
            // In FishNet, StartConnection only begins starting the server, and Started turns true
            // later through the transport. This stub starts at once and spawns the scene's network
            // objects within the call.
            Started = true;
            foreach (var go in UnityEngine.Object.FindObjectsByType<NetworkBehaviour>(FindObjectsSortMode.None).Select(b => b.gameObject).Distinct().ToList())
                Spawn(go);
            return true;
        }

        public void Spawn(GameObject go, NetworkConnection owner = null)
        {
            var list = Behaviours(go).Where(b => !b.spawned).ToList();
            foreach (var b in list) { b.spawned = true; b.Owner = owner; }
            spawned.AddRange(list);
            list.ForEach(b => b.OnStartNetwork());
            if (Started) list.ForEach(b => b.OnStartServer());
            if (manager.ClientManager.Started) list.ForEach(b => b.OnStartClient());
        }
        static IEnumerable<NetworkBehaviour> Behaviours(GameObject go) =>
            go.components.OfType<NetworkBehaviour>().Concat(go.transform.children.SelectMany(c => Behaviours(c.gameObject)));

        internal void SpawnPlayer(NetworkConnection connection)
        {
            var player = UnityEngine.Object.Instantiate(manager.playerPrefab);
            if (manager.spawnPoints.Count > 0)
            {
                var at = manager.spawnPoints[nextSpawnPoint++ % manager.spawnPoints.Count];
                player.transform.position = at.position;
                player.transform.rotation = at.rotation;
            }
            Spawn(player, connection);
        }

        // A remote client joins: a new connection whose player spawns.
        public NetworkConnection ConnectRemoteClient()
        {
            var connection = new NetworkConnection();
            SpawnPlayer(connection);
            return connection;
        }

        // A client leaves: its objects are despawned and destroyed.
        public void DisconnectClient(NetworkConnection connection)
        {
            var owned = Spawned.Where(b => b.Owner == connection).ToList();
            foreach (var b in owned)
            {
                b.OnStopServer();
                b.OnStopNetwork();
                b.spawned = false;
                spawned.Remove(b);
            }
            foreach (var b in owned) UnityEngine.Object.Destroy(b.gameObject);
        }
    }
}

namespace FishNet.Managing.Client
{
    public class ClientManager
    {
        readonly NetworkManager manager;
        internal ClientManager(NetworkManager manager) => this.manager = manager;
        public bool Started { get; private set; }
        public NetworkConnection Connection { get; private set; }

        // Starts the local client; on a host its player spawns, as the scene's player spawner does.
        public bool StartConnection()
        {
            // Likewise, the client here is started and connected within the call, whereas FishNet
            // connects through the transport afterwards.
            Started = true;
            Connection = new NetworkConnection();
            foreach (var b in manager.ServerManager.Spawned) b.OnStartClient();
            if (manager.ServerManager.Started) manager.ServerManager.SpawnPlayer(Connection);
            return true;
        }
    }
}

namespace FishNet.Managing.Timing
{
    public enum TickType { Tick, LocalTick, LastPacketTick }

    public struct PreciseTick
    {
        public uint Tick;
        public PreciseTick(uint tick) => Tick = tick;
    }

    // 50 ticks a second: one tick each frame, after FixedUpdate.
    public class TimeManager
    {
        public uint Tick { get; private set; }
        public event Action OnTick, OnPostTick;
        /// <summary>
        /// The tick type is ignored and the current tick is always returned, whereas FishNet
        /// distinguishes the local, server and last-packet ticks.
        /// </summary>
        public PreciseTick GetPreciseTick(TickType type) => new(Tick);
        internal void RunTick()
        {
            Tick++;
            OnTick?.Invoke();
            OnPostTick?.Invoke();
        }
    }
}

namespace FishNet.Managing.Transporting
{
    public class TransportManager
    {
        readonly NetworkManager manager;
        internal TransportManager(NetworkManager manager) => this.manager = manager;
        public T GetTransport<T>() where T : Transport => manager.GetComponent<T>();
    }
}

// Imported by the game's files, which use nothing from it; a namespace needs a type to exist.
namespace FishNet.Managing.Object { class Imported { } }

namespace FishNet.Transporting
{
    public enum Channel { Reliable, Unreliable }
    public class Transport : MonoBehaviour { }
}

namespace FishNet.Transporting.Tugboat
{
    public class Tugboat : Transport { }
}

namespace FishNet.Transporting.UTP
{
    public class FishyUnityTransport : Transport
    {
        public RelayServerData relayServerData;
        public void SetRelayServerData(RelayServerData data) => relayServerData = data;
    }
}

namespace FishNet.Transporting.Multipass
{
    public class Multipass : Transport
    {
        public Transport clientTransport;
        public void SetClientTransport(Transport transport) => clientTransport = transport;
    }
}
