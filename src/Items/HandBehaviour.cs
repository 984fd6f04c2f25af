/*
 * Drives a hand prop that its holder can raise, wiggle and lower, with each change mirrored on
 * every client. A press by the owner in ItemActivate picks the next step from the raised and
 * doFunny flags, then calls one of three server RPCs. The server relays each one to a matching
 * client RPC, which runs RaiseLocal, DoFunnyLocal or DownLocal to play a clip and set an animator
 * bool. The owner updates its flags before sending, and every client, the owner included, sets
 * them again when the client RPC arrives. A 3-second window measured from activationTime gates
 * presses and drives useCooldown in Update.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LCGarriDor.Items
{
    public class HandBehaviour : NoisemakerProp
    {
        /// <summary>
        /// The clips are static, so one assignment serves every hand instance; the Local methods
        /// play them at half volume.
        /// </summary>
        public static AudioClip RiseSfx;
        public static AudioClip FunnySfx;
        public static AudioClip DownSfx;
        
        private AudioSource itemAudio;
        private Animator animator;
        
        /// <summary>
        /// Animator parameter hashes are computed once and shared by all instances; they must match
        /// the parameter names in the hand's animator controller.
        /// </summary>
        private static readonly int IsGoingUp = Animator.StringToHash("isGoingUp");
        private static readonly int DoFunny = Animator.StringToHash("doFunny");
        
        /// <summary>
        /// raised tracks whether the hand is up; doFunny marks a wiggle in progress, so a second
        /// wiggle is not started until the coroutine or DownLocal clears it.
        /// </summary>
        private bool raised = false;
        private bool doFunny = false;

        /// <summary>
        /// Time of the last accepted press; Start sets it to the spawn time, so the item ignores
        /// presses for its first 3 seconds.
        /// </summary>
        private float activationTime = 0;

        public override void Start()
        {
            base.Start();
            itemAudio = gameObject.GetComponent<AudioSource>();
            // GetComponentInChildren searches this object and its children for the animator, while
            // the AudioSource is looked up on this object only.
            animator = gameObject.GetComponentInChildren<Animator>();
            activationTime = Time.time;
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            // Only the owner's button-down counts, and only once 3 or more seconds have passed
            // since the last accepted press; a press at 2.9 seconds is dropped without touching
            // the timer.
            if (!IsOwner || !buttonDown || Time.time - activationTime < 3)
                return;

            // The timer restarts before the branch, so every accepted press starts a new 3-second
            // wait, including one that ends in the early return below.
            activationTime = Time.time;
            if (!raised)
            {
                raised = true;
                RaiseServerRpc();
            }
            else
            {
                // Once the hand is raised, each press is a coin flip: the int overload of Range(0,
                // 2) yields 0 or 1, so wiggling and lowering each come up about half the time.
                if (Random.Range(0, 2) == 0)
                {
                    // A wiggle already in progress is not restarted, and the hand stays up.
                    if (doFunny)
                        return;
                    
                    doFunny = true;
                    FunnyServerRpc();
                }
                else
                {
                    raised = false;
                    DownServerRpc();
                }
            }
        }

        public override void Update()
        {
            base.Update();
            
            // Reapplied every frame: useCooldown is 10 during the 3 seconds after a press and 0
            // afterwards, so a press at t=20 gives 10 until t=23.
            useCooldown = Time.time - activationTime < 3 ? 10 : 0;
        }

        /// <summary>
        /// Runs on each client from RaiseClientRpc; setting raised here keeps clients other than
        /// the owner in step with the owner's flag.
        /// </summary>
        public void RaiseLocal()
        {
            raised = true;
            itemAudio.PlayOneShot(RiseSfx, 0.5f);
            animator.SetBool(IsGoingUp, true);
        }

        public void DoFunnyLocal()
        {
            doFunny = true;
            itemAudio.PlayOneShot(FunnySfx, 0.5f);
            animator.SetBool(DoFunny, true);
            // The coroutine clears the wiggle again, so the animator bool acts as a short pulse
            // rather than a lasting state.
            StartCoroutine(FunnyCoroutine());
        }

        private IEnumerator FunnyCoroutine()
        {
            // The bool stays true for one frame plus 1 second before the flag and the animator
            // parameter are reset together.
            yield return null;
            yield return new WaitForSeconds(1);
            doFunny = false;
            animator.SetBool(DoFunny, false);
        }

        public void DownLocal()
        {
            // A wiggle in progress is cancelled first so both animator bools go false together; if
            // the coroutine is still running, it later writes the same false values again.
            if (doFunny)
            {
                doFunny = false;
                animator.SetBool(DoFunny, false);
            }

            raised = false;
            itemAudio.PlayOneShot(DownSfx, 0.5f);
            animator.SetBool(IsGoingUp, false);
        }
        
        /// <summary>
        /// Any client may call this, because ownership is not required. A direct call sends a
        /// message under the id registered in __initializeRpcs. The body past the second check runs
        /// only on the server or host, when the call comes through __rpc_handler_3596734070 with
        /// the stage set to Server.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void RaiseServerRpc()
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var serverRpcParams = default(ServerRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendServerRpc(3596734070u, serverRpcParams, RpcDelivery.Reliable);
                __endSendServerRpc(ref bufferWriter, 3596734070u, serverRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage != __RpcExecStage.Server || !networkManager.IsServer && !networkManager.IsHost)
                return;
            // Resetting the stage before relaying makes RaiseClientRpc see a plain call, so it
            // sends to the clients instead of running its body here.
            __rpc_exec_stage = __RpcExecStage.None;
            RaiseClientRpc();
        }
        /// <summary>
        /// Mirrors the server path: called on the server or host, it broadcasts the message. The
        /// body reaches RaiseLocal only when its handler enters with the stage set to Execute on a
        /// client or host.
        /// </summary>
        [ClientRpc]
        public void RaiseClientRpc()
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var clientRpcParams = default(ClientRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendClientRpc(3694110718u, clientRpcParams, RpcDelivery.Reliable);
                __endSendClientRpc(ref bufferWriter, 3694110718u, clientRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage != __RpcExecStage.Execute || !networkManager.IsClient && !networkManager.IsHost)
                return;
            __rpc_exec_stage = __RpcExecStage.None;
            RaiseLocal();
        }
        /// <summary>
        /// Same relay as RaiseServerRpc, ending in FunnyClientRpc and then DoFunnyLocal on each
        /// client.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void FunnyServerRpc()
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var serverRpcParams = default(ServerRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendServerRpc(2903330174u, serverRpcParams, RpcDelivery.Reliable);
                __endSendServerRpc(ref bufferWriter, 2903330174u, serverRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage != __RpcExecStage.Server || !networkManager.IsServer && !networkManager.IsHost)
                return;
            __rpc_exec_stage = __RpcExecStage.None;
            FunnyClientRpc();
        }
        [ClientRpc]
        public void FunnyClientRpc()
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var clientRpcParams = default(ClientRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendClientRpc(1174699336u, clientRpcParams, RpcDelivery.Reliable);
                __endSendClientRpc(ref bufferWriter, 1174699336u, clientRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage != __RpcExecStage.Execute || !networkManager.IsClient && !networkManager.IsHost)
                return;
            __rpc_exec_stage = __RpcExecStage.None;
            DoFunnyLocal();
        }
        /// <summary>
        /// Same relay again, ending in DownClientRpc and then DownLocal, which also cancels any
        /// wiggle.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void DownServerRpc()
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var serverRpcParams = default(ServerRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendServerRpc(472768968u, serverRpcParams, RpcDelivery.Reliable);
                __endSendServerRpc(ref bufferWriter, 472768968u, serverRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage != __RpcExecStage.Server || !networkManager.IsServer && !networkManager.IsHost)
                return;
            __rpc_exec_stage = __RpcExecStage.None;
            DownClientRpc();
        }
        [ClientRpc]
        public void DownClientRpc()
        {
            var networkManager = NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            var clientRpcParams = default(ClientRpcParams);
            if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendClientRpc(2512040063u, clientRpcParams, RpcDelivery.Reliable);
                __endSendClientRpc(ref bufferWriter, 2512040063u, clientRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage != __RpcExecStage.Execute || !networkManager.IsClient && !networkManager.IsHost)
                return;
            __rpc_exec_stage = __RpcExecStage.None;
            DownLocal();
        }
        protected override void __initializeVariables()
        {
            base.__initializeVariables();
        }

        /// <summary>
        /// Each id must match the one the matching RPC method uses when sending, or incoming
        /// messages will not reach that method; the base registrations run afterwards.
        /// </summary>
        protected override void __initializeRpcs()
        {
            __registerRpc(3596734070u, __rpc_handler_3596734070, nameof(RaiseServerRpc));
            __registerRpc(3694110718u, __rpc_handler_3694110718, nameof(RaiseClientRpc));
            __registerRpc(2903330174u, __rpc_handler_2903330174, nameof(FunnyServerRpc));
            __registerRpc(1174699336u, __rpc_handler_1174699336, nameof(FunnyClientRpc));
            __registerRpc(472768968u, __rpc_handler_472768968, nameof(DownServerRpc));
            __registerRpc(2512040063u, __rpc_handler_2512040063, nameof(DownClientRpc));
            base.__initializeRpcs();
        }
        
        /// <summary>
        /// These RPCs take no arguments, so the handlers read nothing from the reader. Each one
        /// sets the stage, calls the method so its body runs, then resets the stage to None.
        /// </summary>
        private static void __rpc_handler_3596734070(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;

            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((HandBehaviour)target).RaiseServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        private static void __rpc_handler_3694110718(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((HandBehaviour)target).RaiseClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        private static void __rpc_handler_2903330174(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;

            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((HandBehaviour)target).FunnyServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        private static void __rpc_handler_1174699336(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((HandBehaviour)target).FunnyClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        private static void __rpc_handler_472768968(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;

            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((HandBehaviour)target).DownServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        private static void __rpc_handler_2512040063(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            var networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
                return;
            
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((HandBehaviour)target).DownClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;        
        }

        protected internal override string __getTypeName() => nameof(HandBehaviour);
    }
}
