// Stand-in for Netcode for GameObjects' NetworkManager (Unity.Netcode): the one process is the host
// (server and its own client, LocalClientId 0). It hands out NetworkObject ids, keeps the table of
// spawned objects and the registered network prefabs, and holds the static RPC handler table that
// the plug-in's [RuntimeInitializeOnLoadMethod] methods fill.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkPrefab
    {
        public GameObject Prefab;
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        // Handlers registered by id for every NetworkBehaviour; looked up when the behaviour itself
        // registered none for that id (see NetworkBehaviour.__endSendServerRpc).
        internal static readonly Dictionary<uint, RpcReceiveHandler> __rpc_func_table = new();
        internal static readonly Dictionary<uint, string> __rpc_name_table = new();

        public static NetworkManager Singleton { get; private set; }

        public LogLevel LogLevel = LogLevel.Normal;

        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }

        [System.NonSerialized] private readonly List<NetworkPrefab> _prefabs = new();
        [System.NonSerialized] internal readonly Dictionary<ulong, NetworkObject> spawnedObjects = new();
        [System.NonSerialized] private ulong _lastObjectId;

        public IReadOnlyList<NetworkPrefab> NetworkPrefabs => _prefabs;

        private void Awake()
        {
            if (Singleton == null) Singleton = this;
        }

        private void OnDestroy()
        {
            if (IsListening) Shutdown();
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        public bool StartHost()
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Cannot start host while an instance is already running");
                return false;
            }
            Singleton = this;
            LocalClientId = ServerClientId;
            IsServer = IsHost = IsClient = IsListening = true;
            return true;
        }

        public void Shutdown()
        {
            foreach (var obj in spawnedObjects.Values.ToList())
                if (obj != null && obj.IsSpawned) obj.Despawn(true);
            spawnedObjects.Clear();
            IsServer = IsHost = IsClient = IsListening = false;
        }

        public void AddNetworkPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                Debug.LogError("[Netcode] Cannot add a null network prefab");
                return;
            }
            if (prefab.GetComponent<NetworkObject>() == null)
            {
                Debug.LogError($"[Netcode] Prefab {prefab.name} cannot be added as a network prefab: it has no NetworkObject");
                return;
            }
            if (_prefabs.Any(p => ReferenceEquals(p.Prefab, prefab))) return;
            _prefabs.Add(new NetworkPrefab { Prefab = prefab });
        }

        internal ulong NextNetworkObjectId() => ++_lastObjectId;
    }
}
