/*
 * Makes a keyboard prop whose owner can play a random clip at most once every 5 seconds, with the
 * server raising audible noise for it. A press sends UseServerRpc; the server plays one noise and
 * picks a clip index, which UseClientRpc carries to every client to play from
 * AssetLoader.Assets.KeyboardClips. While that clip plays, the owner's Update asks the server for
 * more noise about once a second, through the owner-only EmitNoiseServerRpc, between 1 and 5
 * seconds after the press.
 */
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LCGarriDor.Items
{
    public class KeyboardBehaviour : NoisemakerProp
    {
        private AudioSource itemAudio;
        
        /// <summary>
        /// lastUse gates presses and the noise window, and lastEmit spaces repeat noises. Both
        /// start at the spawn time, so the first press is accepted only after 5 seconds.
        /// </summary>
        private float lastUse;
        private float lastEmit;

        public override void Start()
        {
            base.Start();
            itemAudio = gameObject.GetComponent<AudioSource>();
            lastUse = Time.time;
            lastEmit = Time.time;
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            // Strictly more than 5 seconds must pass; a press at exactly 5.0 seconds is ignored.
            if (!IsOwner || !buttonDown || Time.time - lastUse <= 5)
                return;
            
            lastUse = Time.time;
            
            UseServerRpc();
        }

        public override void Update()
        {
            base.Update();

            // useCooldown uses the same boundary: it is 10 up to and including 5 seconds after a
            // press, and 0 after that.
            useCooldown = Time.time - lastUse > 5 ? 0 : 10;

            // Emits only on the owner, only while the audio source is playing, only with more than
            // 1 second since the last emit, and only while lastUse is between 1 and 5 seconds ago.
            // For example, a press at t=10 can emit just after t=11, then about once a second
            // until t=15.
            if (!IsOwner || !itemAudio.isPlaying || Time.time - lastEmit <= 1 || Time.time - lastUse <= 1 || Time.time - lastUse > 5)
                return;
            lastEmit = Time.time;
            EmitNoiseServerRpc();
        }

        [ServerRpc(RequireOwnership = false)]
        public void UseServerRpc()
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var serverRpcParams = default(ServerRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendServerRpc(1881184228u, serverRpcParams, RpcDelivery.Reliable);
                __endSendServerRpc(ref bufferWriter, 1881184228u, serverRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost))
                return;
            __rpc_exec_stage = __RpcExecStage.None;
            RoundManager.Instance.PlayAudibleNoise(transform.position, 40, 0.85f);
            // The int overload of Random.Range excludes the upper bound, so the index runs from 0
            // to Count-1. Picking it on the server gives every client the same clip.
            UseClientRpc(Random.Range(0, AssetLoader.Assets.KeyboardClips.Count));
        }

        [ClientRpc]
        public void UseClientRpc(int indexClip)
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var clientRpcParams = default(ClientRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendClientRpc(1482408506u, clientRpcParams, RpcDelivery.Reliable);
                // The index is written bit-packed after the header, and __rpc_handler_1482408506
                // reads it back with ByteUnpacker in the same order.
                BytePacker.WriteValueBitPacked(bufferWriter, indexClip);
                __endSendClientRpc(ref bufferWriter, 1482408506u, clientRpcParams, RpcDelivery.Reliable);
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost))
                return;
            __rpc_exec_stage = __RpcExecStage.None;
            itemAudio.PlayOneShot(AssetLoader.Assets.KeyboardClips[indexClip]);
        }

        /// <summary>
        /// Unlike the other RPCs, this one requires ownership. The sender checks it before sending,
        /// and the handler checks the sender id again on the server, logging an error and dropping
        /// the call on a mismatch.
        /// </summary>
        [ServerRpc]
        public void EmitNoiseServerRpc()
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var serverRpcParams = default(ServerRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                if (OwnerClientId != networkManager.LocalClientId)
                {
                    if (networkManager.LogLevel <= LogLevel.Normal)
                        Debug.LogError("Only the owner can invoke a ServerRpc that requires ownership!");
                    return;
                }
                FastBufferWriter bufferWriter = __beginSendServerRpc(1927208663u, serverRpcParams, RpcDelivery.Reliable);
                __endSendServerRpc(ref bufferWriter, 1927208663u, serverRpcParams, RpcDelivery.Reliable);
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost))
                return;
            __rpc_exec_stage = __RpcExecStage.None;
            // Same noise call as a press, repeated while the clip plays.
            RoundManager.Instance.PlayAudibleNoise(transform.position, 40, 0.85f);
        }

        protected override void __initializeVariables()
        {
            base.__initializeVariables();
        }

        /// <summary>
        /// These ids must match the ones used in the send calls above, or messages will not reach
        /// their methods.
        /// </summary>
        protected override void __initializeRpcs()
        {
            __registerRpc(1881184228u, __rpc_handler_1881184228, nameof(UseServerRpc));
            __registerRpc(1482408506u, __rpc_handler_1482408506, nameof(UseClientRpc));
            __registerRpc(1927208663u, __rpc_handler_1927208663, nameof(EmitNoiseServerRpc));
            base.__initializeRpcs();
        }

        private static void __rpc_handler_1881184228(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((KeyboardBehaviour) target).UseServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_1482408506(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            int value;
            ByteUnpacker.ReadValueBitPacked(reader, out value);
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((KeyboardBehaviour) target).UseClientRpc(value);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        
        private static void __rpc_handler_1927208663(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            if (rpcParams.Server.Receive.SenderClientId != target.OwnerClientId)
            {
                if (networkManager.LogLevel <= LogLevel.Normal)
                    Debug.LogError("Only the owner can invoke a ServerRpc that requires ownership!");
                return;
            }
            
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((KeyboardBehaviour) target).EmitNoiseServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        protected internal override string __getTypeName() => nameof(KeyboardBehaviour);
    }
}
