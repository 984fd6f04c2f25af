/*
 * Makes a one-use ticket that has the server deliver a sausage item and consumes the ticket on
 * every peer. ItemActivate marks the ticket used and calls the server RPC. The server plays a
 * noise, passes the sausage asset to the dropship delivery, runs Activate itself when it is not
 * the host, and broadcasts the client RPC so each client runs Activate. Activate plays the
 * ordering sound, removes the ticket from the holder's hand and deactivates it.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using LCGarriDor.Patchers;
using LCGarriDor.AssetLoader;

namespace LCGarriDor.Items
{
    public class SausageTicketBehaviour : PhysicsProp
    {
        /// <summary>
        /// Set locally before the request, so repeated presses on the owner send only one order; it
        /// is not synced to other peers.
        /// </summary>
        private bool hasBeenUsed;
        AudioSource itemAudio;

        public override void Start()
        {
            base.Start();
            itemAudio = gameObject.GetComponent<AudioSource>();
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            // The check and flag come before base.ItemActivate, so base handling runs on every
            // press whether or not an order goes out.
            if (buttonDown && IsOwner && !hasBeenUsed && !deactivated)
            {
                hasBeenUsed = true;
                ActivateServerRpc();
            }
            base.ItemActivate(used, buttonDown);
        }

        public void Activate()
        {
            itemAudio.PlayOneShot(Assets.Comsau);
            DestroyObjectInHand(playerHeldBy);
            // Once deactivated is set, ItemActivate ignores the ticket on any peer that still has
            // it.
            deactivated = true;
        }

        public void OrderSausageServer()
        {
            // Delivery happens only on the server, even if this method is called elsewhere.
            if (!IsServer) return;
            ItemDropshipPatch.DeliverItemServer(Assets.Sausage);
        }

        [ServerRpc(RequireOwnership = false)]
        public void ActivateServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ServerRpcParams serverRpcParams = default;

                if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
                {
                    bufferWriter = __beginSendServerRpc(3326348728u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 3326348728u, serverRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;
                    // Noise range 10 and loudness 0.5, at the ticket's position.
                    RoundManager.Instance.PlayAudibleNoise(base.transform.position, 10f, 0.5f);
                    // The order is placed once, on the server, not once per client.
                    OrderSausageServer();
                    // A non-host server never runs the client body, so it calls Activate directly;
                    // the host gets Activate through the client RPC.
                    if (!IsHost) Activate();
                    ActivateClientRpc();
                }
            }
        }

        [ClientRpc]
        public void ActivateClientRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ClientRpcParams clientRpcParams = default;

                if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
                {
                    bufferWriter = __beginSendClientRpc(1955070242u, clientRpcParams, RpcDelivery.Reliable);
                    __endSendClientRpc(ref bufferWriter, 1955070242u, clientRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Execute && (networkManager.IsClient || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;
                    Activate();
                }
            }
        }

        [RuntimeInitializeOnLoadMethod]
        internal static void InitializeRPCS_SausageTicketBehaviour()
        {
            // Keys must equal the ids used by the send calls for the handlers to be reached.
            NetworkManager.__rpc_func_table[3326348728u] = __rpc_handler_3326348728;
            NetworkManager.__rpc_func_table[1955070242u] = __rpc_handler_1955070242;
        }

        private static void __rpc_handler_3326348728(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((SausageTicketBehaviour)target).ActivateServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_1955070242(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((SausageTicketBehaviour)target).ActivateClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
    }
}
