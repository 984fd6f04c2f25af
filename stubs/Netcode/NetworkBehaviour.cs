// Stand-in for Netcode for GameObjects' NetworkBehaviour (Unity.Netcode): a MonoBehaviour that reads
// its network state from the NetworkObject on itself or a parent and the host's NetworkManager, and
// carries the hooks that woven RPC code calls. As the one process is the host, a woven RPC's
// __endSend... hands the written bytes straight to the handler for that id on this same object:
// first the one this behaviour registered with __registerRpc in __initializeRpcs, else the one in
// NetworkManager.__rpc_func_table.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] internal __RpcExecStage __rpc_exec_stage = __RpcExecStage.None;
        [NonSerialized] private Dictionary<uint, RpcReceiveHandler> _rpcHandlers;

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();

        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsSpawned => NetworkObject is NetworkObject o && o != null && o.IsSpawned;
        public ulong OwnerClientId => NetworkObject is NetworkObject o && o != null ? o.OwnerClientId : NetworkManager.ServerClientId;
        public bool IsOwner => NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }

        protected virtual void __initializeVariables() { }
        protected virtual void __initializeRpcs() { }
        protected internal virtual string __getTypeName() => nameof(NetworkBehaviour);

        // Called by NetworkObject.Spawn before OnNetworkSpawn.
        internal void InitializeNetcode()
        {
            __rpc_exec_stage = __RpcExecStage.None;
            __initializeVariables();
            __initializeRpcs();
        }

        protected void __registerRpc(uint hash, RpcReceiveHandler handler, string rpcMethodName)
        {
            (_rpcHandlers ??= new Dictionary<uint, RpcReceiveHandler>())[hash] = handler;
            NetworkManager.__rpc_name_table[hash] = rpcMethodName;
        }

        protected internal FastBufferWriter __beginSendServerRpc(uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery) =>
            new(64);

        protected internal void __endSendServerRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery)
        {
            var bytes = bufferWriter.ToArray();
            bufferWriter.Dispose();
            var manager = NetworkManager;
            if (manager == null || !manager.IsListening || !manager.IsClient) return;
            // The server is this process: the RPC arrives from the local client.
            var rpcParams = new __RpcParams { Server = new ServerRpcParams { Receive = new ServerRpcReceiveParams { SenderClientId = manager.LocalClientId } } };
            Deliver(rpcMethodId, bytes, rpcParams);
        }

        protected internal FastBufferWriter __beginSendClientRpc(uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery) =>
            new(64);

        protected internal void __endSendClientRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery)
        {
            var bytes = bufferWriter.ToArray();
            bufferWriter.Dispose();
            var manager = NetworkManager;
            if (manager == null || !manager.IsListening || !manager.IsServer) return;
            // The only client this host reaches is its own.
            if (!manager.IsClient) return;
            var rpcParams = new __RpcParams { Server = new ServerRpcParams { Receive = new ServerRpcReceiveParams { SenderClientId = NetworkManager.ServerClientId } }, Client = clientRpcParams };
            Deliver(rpcMethodId, bytes, rpcParams);
        }

        private void Deliver(uint rpcMethodId, byte[] bytes, __RpcParams rpcParams)
        {
            if (!IsSpawned)
            {
                Debug.LogWarning($"[Netcode] RPC {RpcName(rpcMethodId)} on {name} ({__getTypeName()}) dropped: its NetworkObject is not spawned");
                return;
            }
            RpcReceiveHandler handler = null;
            if (_rpcHandlers == null || !_rpcHandlers.TryGetValue(rpcMethodId, out handler))
                NetworkManager.__rpc_func_table.TryGetValue(rpcMethodId, out handler);
            if (handler == null)
            {
                Debug.LogWarning($"[Netcode] RPC {RpcName(rpcMethodId)} on {name} ({__getTypeName()}) has no registered handler");
                return;
            }
            try
            {
                handler(this, new FastBufferReader(bytes), rpcParams);
            }
            catch (Exception e)
            {
                // As when a received message fails: logged, and the behaviour is no longer executing.
                __rpc_exec_stage = __RpcExecStage.None;
                EngineLoop.Report(e);
            }
        }

        private static string RpcName(uint id) => NetworkManager.__rpc_name_table.TryGetValue(id, out var n) ? $"{n} ({id})" : id.ToString();
    }
}
