/*
 * Makes a food item that its owner can eat, with the eating carried out across the network. The
 * owner asks the server, which plays an audible noise, runs the local eat step itself when it is
 * not the host, and tells every client to run that step. The local eat step plays a sound, records
 * the time in a shared per-player dictionary when someone holds the item, disables the component
 * and removes the item from the hand. At start, the scrap value is set randomly from 40 percent of
 * the item's configured range.
 */
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using LCGarriDor.Patchers;
using LCGarriDor.AssetLoader;

namespace LCGarriDor.Items
{
    class SausageBehaviour : PhysicsProp
    {
        AudioSource itemAudio;

        public override void Start()
        {
            base.Start();

            itemAudio = gameObject.GetComponent<AudioSource>();
            // A random int between 40 percent of minValue and 40 percent of maxValue, upper end
            // excluded: minValue 100 and maxValue 200 give Range(40, 80), so 40 to 79.
            SetScrapValue(UnityEngine.Random.Range((int)(itemProperties.minValue * 0.4), (int)(itemProperties.maxValue * 0.4)));
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            // Base handling runs first either way. Only the owner sends the request, and not while
            // the item is deactivated or before StartOfRound exists.
            if (!deactivated && buttonDown && StartOfRound.Instance != null && IsOwner)
            {
                UseItemServerRpc();
            }
        }

        public override void PlayDropSFX()
        {
            // After eating, enabled is false, so a later drop marks the item as landed without
            // playing the drop sound.
            if (!enabled)
                hasHitGround = true;
            else
                base.PlayDropSFX();
        }

        [ServerRpc(RequireOwnership = false)]
        public void UseItemServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ServerRpcParams serverRpcParams = default;

                // Caller side: there are no arguments, so only the id is sent. RequireOwnership is
                // false, so any client may send it.
                if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
                {
                    bufferWriter = __beginSendServerRpc(1144366676u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 1144366676u, serverRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;
                    // Noise range 17 and loudness 0.3. It is flagged as inside the closed ship
                    // when the item is in the ship room and the hangar doors are shut.
                    RoundManager.Instance.PlayAudibleNoise(base.transform.position, 17f, 0.3f, 0, isInShipRoom && StartOfRound.Instance.hangarDoorsClosed);
                    // A host also runs the client RPC body below, so only a non-host server eats
                    // locally here, which keeps the host from running the step twice.
                    if (!IsHost)
                    {
                        UseItemLocal();
                    }
                    UseItemClientRpc();
                }
            }
        }

        [ClientRpc]
        public void UseItemClientRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ClientRpcParams clientRpcParams = default;

                if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
                {
                    bufferWriter = __beginSendClientRpc(3396988321u, clientRpcParams, RpcDelivery.Reliable);
                    __endSendClientRpc(ref bufferWriter, 3396988321u, clientRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Execute && (networkManager.IsClient || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;
                    UseItemLocal();
                }
            }
        }

        public void UseItemLocal()
        {
            itemAudio.PlayOneShot(Assets.EatClip);
            // Timestamp keyed by the holder's client id. If nobody holds the item, the sound still
            // plays and the item is still removed.
            if (playerHeldBy) PlayerControllerBPatch.SausageDict[playerHeldBy.playerClientId] = Time.time;
            // PlayDropSFX checks this flag to skip the drop sound.
            enabled = false;
            DestroyObjectInHand(playerHeldBy);
        }

        [RuntimeInitializeOnLoadMethod]
        internal static void InitializeRPCS_SausageBehaviour()
        {
            // Keys must match the ids in the send calls. Each handler sets the exec stage so the
            // rerun reaches the server or client body, then resets it.
            NetworkManager.__rpc_func_table[1144366676u] = __rpc_handler_1144366676;
            NetworkManager.__rpc_func_table[3396988321u] = __rpc_handler_3396988321;
        }

        private static void __rpc_handler_1144366676(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((SausageBehaviour)target).UseItemServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_3396988321(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((SausageBehaviour)target).UseItemClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
    }
}
