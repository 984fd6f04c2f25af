/*
 * Turns a grabbable physics prop into a timed hazard: once picked up it becomes active and hums
 * with a fan sound, and its owner makes it emit noise every three seconds. After a random overheat
 * delay it starts burning its holder, and a few seconds later it explodes. The server rolls each
 * random delay and sends it through paired ServerRpc/ClientRpc methods, so every peer runs
 * Activate, Drop and Launch with the same numbers and then checks the timers itself in Update
 * against Time.time. Dropping it starts a short timer after which an item left on the ground shuts
 * down. Using it either jumps straight to the overheat phase or, if already there, explodes it.
 * Coroutines cross-fade a calm and a loud fan clip to match the phase.
 */
using System;
using System.Collections;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using Unity.Netcode;
using UnityEngine;
using Random = System.Random;

namespace LCGarriDor.Items
{
    internal class PcEvderelBehaviour : PhysicsProp
    {
        /// <summary>
        /// Two separate sources let the calm and loud clips overlap while their volumes cross-fade.
        /// </summary>
        private AudioSource _lowFanAudio;
        private AudioSource _highFanAudio;

        private AudioClip _calmFan;
        private AudioClip _highFan;
        
        /// <summary>
        /// Reference time for both phase thresholds; IsOverheating and IsExploding measure elapsed
        /// time from here, and Launch moves it backwards to skip ahead.
        /// </summary>
        private float _activatedAt;

        /// <summary>
        /// Set and cleared only through Activate and Deactivate, so the RPC paths keep it in step
        /// across peers; the audio loop also stops when it goes false.
        /// </summary>
        public bool isActive;
        /// <summary>
        /// Starts true so an item that is activated without ever being held can still time out
        /// through the drop check in Update.
        /// </summary>
        private bool _isDropped = true;
        private float _droppedAt;
        
        /// <summary>
        /// Seconds an item may lie on the ground after Drop before Update deactivates it.
        /// </summary>
        private float _droppedTime;
        /// <summary>
        /// Both are offsets in seconds from _activatedAt; _explodeTime is always larger because
        /// ActivateServerRpc builds it by adding to the overheat roll.
        /// </summary>
        private float _overheatTime;
        private float _explodeTime;
        
        /// <summary>
        /// Throttle timestamps: noise every 3 s, burn damage every 0.5 s.
        /// </summary>
        private float _lastNoiseEmitted;
        private float _lastDamageTook;
        
        /// <summary>
        /// Only the server path draws from this; clients receive the rolled values as RPC
        /// arguments, so each instance's own seed never changes the shared timings.
        /// </summary>
        private readonly Random _random = new Random();

        /// <summary>
        /// Blocks repeat activation requests while one is pending; Activate clears it when the
        /// ClientRpc comes back, even if the item was already active.
        /// </summary>
        private bool _activateCalled = false;
        
        /// <summary>
        /// The clips must be read before InitAudioSource runs, because that method copies them into
        /// the sources.
        /// </summary>
        public override void Start()
        {
            base.Start();
            _calmFan = Assets.LowFan;
            _highFan = Assets.HighFan;
            
            InitAudioSource();
            
            // Starts the damage throttle at spawn, so the first burn can come no sooner than 0.5 s
            // after Start.
            _lastDamageTook = Time.time;
        }

        /// <summary>
        /// Both sources are 3D with linear rolloff: full volume within 5 units, silent beyond 20.
        /// They start at volume 0 so the first fade in Activate rises from silence.
        /// </summary>
        private void InitAudioSource()
        {
            _lowFanAudio = gameObject.AddComponent<AudioSource>();
            _lowFanAudio.spatialBlend = 1;
            _lowFanAudio.dopplerLevel = 0.3f;
            _lowFanAudio.spread = 45;
            _lowFanAudio.rolloffMode = AudioRolloffMode.Linear;
            _lowFanAudio.minDistance = 5;
            _lowFanAudio.maxDistance = 20;
            _lowFanAudio.clip = _calmFan;
            _lowFanAudio.volume = 0;
            
            _highFanAudio = gameObject.AddComponent<AudioSource>();
            _highFanAudio.spatialBlend = 1;
            _highFanAudio.dopplerLevel = 0.3f;
            _highFanAudio.spread = 45;
            _highFanAudio.rolloffMode = AudioRolloffMode.Linear;
            _highFanAudio.minDistance = 5;
            _highFanAudio.maxDistance = 20;
            _highFanAudio.clip = _highFan;
            _highFanAudio.volume = 0;
        }

        /// <summary>
        /// Only the owning peer sends the activation request on pickup, so one grab produces one
        /// RPC rather than one from every peer.
        /// </summary>
        public override void GrabItem()
        {
            base.GrabItem();
            if (IsOwner && playerHeldBy && !deactivated && !_activateCalled)
            {
                _activateCalled = true;
                ActivateServerRpc();
            }
        }

        /// <summary>
        /// Owner-only for the same reason; the server then rolls the ground timeout and broadcasts
        /// it.
        /// </summary>
        public override void DiscardItem()
        {
            base.DiscardItem();
            if (IsOwner && !deactivated)
            {
                DropServerRpc();
            }
        }

        /// <summary>
        /// Runs on every peer, and apart from the noise RPC nothing here checks ownership: each
        /// instance applies the timers itself from the synced values.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (deactivated) return;
            
            if (!isActive)
            {
                // Fallback for a holder set without GrabItem having sent a request;
                // _activateCalled keeps this to one request per pending activation.
                if (playerHeldBy && !_activateCalled)
                {
                    _activateCalled = true;
                    ActivateServerRpc();
                }
                return;
            }

            if (Time.time - _lastNoiseEmitted >= 3 && IsOwner)
            {
                _lastNoiseEmitted = Time.time;
                MakeNoiseServerRpc();
            }

            // Checked before the drop and burn logic so an item past its explode time never deals
            // burn damage that frame.
            if (IsExploding())
            {
                Explode();
                // Explode has just cleared isActive, so an item still in hand at once asks for a
                // fresh cycle with newly rolled timers.
                if (playerHeldBy && !_activateCalled)
                {
                    _activateCalled = true;
                    ActivateServerRpc();
                }
                return;
            }
            
            // Only an item that is both not held and flagged dropped times out; with _droppedTime
            // 6, an item dropped at t=100 deactivates on the first frame at or after t=106.
            if (!playerHeldBy && _isDropped && Time.time - _droppedAt >= _droppedTime) Deactivate();

            // While overheating, the holder takes 2 burn damage at most every 0.5 s, about 4 per
            // second.
            if (IsOverheating() && Time.time - _lastDamageTook >= 0.5 && playerHeldBy)
            {
                _lastDamageTook = Time.time;
                playerHeldBy.DamagePlayer(2, true, true, CauseOfDeath.Burning);
            }
        }

        /// <summary>
        /// Only the button press, not the release, sends a launch, and only from the owner.
        /// </summary>
        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (!deactivated && buttonDown && IsOwner)
            {
                LaunchServerRpc();
            }
        }

        /// <summary>
        /// Entry point for every peer, reached through ActivateClientRpc (or directly on a server
        /// that is not a host). The guard after clearing _activateCalled means a repeat call on an
        /// active item only ends the pending request; the timers are kept.
        /// </summary>
        public void Activate(float overheat, float explode)
        {
            _activateCalled = false;
            
            if (isActive) return;
            // An item activated while not held counts as dropped at once, though _droppedAt and
            // _droppedTime stay at their last values until a Drop arrives.
            _isDropped = !playerHeldBy;

            isActive = true;

            _activatedAt = Time.time;
            
            _overheatTime = overheat;
            _explodeTime = explode;

            // Zeroing both volumes first makes the fade below start from silence even if a prior
            // cycle left a fan audible.
            _highFanAudio.volume = 0;
            _lowFanAudio.volume = 0;

            // Stops any audio loop and fade left from a previous cycle, so only one
            // PCAudioCoroutine drives the sources.
            StopAllCoroutines();
            StartCoroutine(FadeAudio(1, 0));
            StartCoroutine(PCAudioCoroutine());
        }

        /// <summary>
        /// Ignored while inactive, so a drop message for an item that has already shut down does
        /// not arm a timer.
        /// </summary>
        public void Drop(float dropped)
        {
            if (!isActive) return;

            _droppedAt = Time.time;
            _droppedTime = dropped;

            _isDropped = true;
        }

        /// <summary>
        /// Only clears the flag; PCAudioCoroutine notices on its next pass and fades both fans out.
        /// </summary>
        public void Deactivate()
        {
            if (!isActive) return;
            
            isActive = false;
        }

        private bool IsOverheating()
        {
            return Time.time - _activatedAt >= _overheatTime;
        }

        private bool IsExploding()
        {
            return Time.time - _activatedAt >= _explodeTime;
        }

        /// <summary>
        /// Deactivates before spawning the blast, so a second call in the same frame returns at the
        /// guard and never spawns a second explosion.
        /// </summary>
        public void Explode()
        {
            if (!isActive) return;
            
            Deactivate();
            
            Landmine.SpawnExplosion(transform.position, true, 0f, 2f, 20, 30f, null, false);
        }

        /// <summary>
        /// Before overheat, _activatedAt is moved back by exactly _overheatTime so overheating
        /// starts now: with overheat 75 and explode 89, the explosion follows 14 s later. Once
        /// already overheating, a launch explodes the item at once.
        /// </summary>
        public void Launch()
        {
            if (!isActive) return;

            if (!IsOverheating()) _activatedAt = Time.time - _overheatTime;
            else Explode();
        }

        /// <summary>
        /// Waits one frame so the fade started alongside it in Activate has taken its starting
        /// volumes. Then, while active, it keeps the clip for the current phase playing and
        /// cross-fades once per phase change. The Mathf.Approximately checks fire only when the old
        /// clip is at full volume, which keeps the fade from restarting every frame.
        /// </summary>
        private IEnumerator PCAudioCoroutine()
        {
            yield return null;
            
            Coroutine currentCoroutine = null;
            while (isActive && !deactivated)
            {
                if (IsOverheating())
                {
                    if (!_highFanAudio.isPlaying) _highFanAudio.Play();
                    if (Mathf.Approximately(_lowFanAudio.volume, 1))
                    {
                        currentCoroutine = StartCoroutine(FadeAudio(0, 1));
                        // Waiting out the 0.5 s fade before stopping the low clip stops it only
                        // once it has gone silent, so there is no audible cut.
                        yield return new WaitForSeconds(0.5f);
                    }
                    if(_lowFanAudio.isPlaying) _lowFanAudio.Stop();
                }
                else
                {
                    if (!_lowFanAudio.isPlaying) _lowFanAudio.Play();
                    if (Mathf.Approximately(_highFanAudio.volume, 1))
                    {
                        currentCoroutine = StartCoroutine(FadeAudio(1, 0));
                        yield return new WaitForSeconds(0.5f);
                    }
                    if(_highFanAudio.isPlaying) _highFanAudio.Stop();
                }

                yield return null;
            }
            
            // Stops an unfinished cross-fade so it cannot fight the final fade to silence, then
            // halts both sources once that fade has had its 0.5 s.
            if(currentCoroutine != null) StopCoroutine(currentCoroutine);
            StartCoroutine(FadeAudio(0, 0));
            yield return new WaitForSeconds(0.5f);
            _lowFanAudio.Stop();
            _highFanAudio.Stop();
        }

        /// <summary>
        /// Lerps both volumes from whatever they are after the first frame to the targets over 0.5
        /// s. The final assignment is needed because the last loop pass uses t below 1: with 0.4 s
        /// elapsed, t is 0.8 and a fade from 0 to 1 sits at 0.8.
        /// </summary>
        private IEnumerator FadeAudio(float lowAudio, float highAudio)
        {
            yield return null;
            float timeElapsed = 0;
            float initialLowVol = _lowFanAudio.volume;
            float initialHighVol = _highFanAudio.volume;

            while (timeElapsed < 0.5)
            {
                _lowFanAudio.volume = Mathf.Lerp(initialLowVol, lowAudio, timeElapsed / 0.5f);
                _highFanAudio.volume = Mathf.Lerp(initialHighVol, highAudio, timeElapsed / 0.5f);
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            _lowFanAudio.volume = lowAudio;
            _highFanAudio.volume = highAudio;
        }

        /// <summary>
        /// RequireOwnership is false so the Update fallback can send it from a peer that is not the
        /// owner.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void ActivateServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            ServerRpcParams serverRpcParams = default;
            // When called on a client (including the host), this branch sends the message; the
            // server's handler re-enters with the stage set to Server and runs the body below.
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                {
                    FastBufferWriter bufferWriter = __beginSendServerRpc(1985376129u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 1985376129u, serverRpcParams, RpcDelivery.Reliable);
                }
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
            
            __rpc_exec_stage = __RpcExecStage.None;
            // Overheat lands in [45, 120) seconds and explode 8 to 20 seconds after it: draws of
            // 0.4 and 0.5 give overheat 0.4·75+45 = 75 and explode 75 + 0.5·12+8 = 89.
            var overheat = (float)(_random.NextDouble() * (120 - 45) + 45);
            var explode = overheat + (float)(_random.NextDouble() * (20 - 8) + 8);
            
            // A host also runs the ClientRpc body locally, so applying the values here as well
            // would be redundant. A server that is not a host never runs that body (see the
            // IsClient/IsHost check there), so it applies them itself.
            if (!IsHost) Activate(overheat, explode);

            ActivateClientRpc(overheat, explode);
        }

        [ClientRpc]
        public void ActivateClientRpc(float overheat, float explode)
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            ClientRpcParams clientRpcParams = default;
            // The sender writes both floats in the order the handler reads them back, overheat
            // first.
            if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
            {
                {
                    FastBufferWriter bufferWriter = __beginSendClientRpc(3794271611u, clientRpcParams, RpcDelivery.Reliable);
                    bufferWriter.WriteValueSafe(overheat);
                    bufferWriter.WriteValueSafe(explode);
                    __endSendClientRpc(ref bufferWriter, 3794271611u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
            
            __rpc_exec_stage = __RpcExecStage.None;
            Activate(overheat, explode);
        }

        [ServerRpc(RequireOwnership = false)]
        public void DropServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            ServerRpcParams serverRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                {
                    FastBufferWriter bufferWriter = __beginSendServerRpc(217129023u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 217129023u, serverRpcParams, RpcDelivery.Reliable);
                }
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
            
            __rpc_exec_stage = __RpcExecStage.None;
            // The ground timeout is drawn from [5, 10) seconds; a draw of 0.2 gives 6.
            var dropped = (float)(_random.NextDouble() * (10 - 5) + 5);

            // Same host split as in ActivateServerRpc: the broadcast covers the host, and a server
            // without a client side applies it here.
            if (!IsHost) Drop(dropped);
            
            DropClientRpc(dropped);
        }

        [ClientRpc]
        public void DropClientRpc(float dropped)
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
            {
                {
                    FastBufferWriter bufferWriter = __beginSendClientRpc(3525580550u, clientRpcParams, RpcDelivery.Reliable);
                    bufferWriter.WriteValueSafe(dropped);
                    __endSendClientRpc(ref bufferWriter, 3525580550u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
            
            __rpc_exec_stage = __RpcExecStage.None;
            Drop(dropped);
        }

        [ServerRpc(RequireOwnership = false)]
        public void LaunchServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            ServerRpcParams serverRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                {
                    FastBufferWriter bufferWriter = __beginSendServerRpc(2095134757u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 2095134757u, serverRpcParams, RpcDelivery.Reliable);
                }
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
            
            __rpc_exec_stage = __RpcExecStage.None;
            
            // Launch rolls nothing, so each peer runs the same deterministic shift of _activatedAt
            // from its own synced timers.
            if (!IsHost) Launch();
            
            LaunchClientRpc();
        }

        [ClientRpc]
        public void LaunchClientRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
            {
                {
                    FastBufferWriter bufferWriter = __beginSendClientRpc(2282514684u, clientRpcParams, RpcDelivery.Reliable);
                    __endSendClientRpc(ref bufferWriter, 2282514684u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
            
            __rpc_exec_stage = __RpcExecStage.None;
            Launch();
        }

        [ServerRpc(RequireOwnership = false)]
        public void MakeNoiseServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            ServerRpcParams serverRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                {
                    FastBufferWriter bufferWriter = __beginSendServerRpc(1700458443u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 1700458443u, serverRpcParams, RpcDelivery.Reliable);
                }
            }
            
            if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
            
            __rpc_exec_stage = __RpcExecStage.None;
            // Only the server raises the noise, passing 22 instead of 15 while overheating; the
            // call needs this peer's IsOverheating, so the server's copy of the timers drives it.
            RoundManager.Instance.PlayAudibleNoise(transform.position, IsOverheating() ? 22 : 15, 0.7f);
        }
        
        protected override void __initializeVariables()
        {
            base.__initializeVariables();
        }

        /// <summary>
        /// Links each message id used in the send calls above to the static handler that decodes
        /// it, so ids here and in the senders must match.
        /// </summary>
        protected override void __initializeRpcs()
        {
            __registerRpc(1985376129u, __rpc_handler_1985376129, "ActivateServerRpc");
            __registerRpc(3794271611u, __rpc_handler_3794271611, "ActivateClientRpc");
            __registerRpc(217129023u, __rpc_handler_217129023, "DropServerRpc");
            __registerRpc(3525580550u, __rpc_handler_3525580550, "DropClientRpc");
            __registerRpc(2095134757u, __rpc_handler_2095134757, "LaunchServerRpc");
            __registerRpc(2282514684u, __rpc_handler_2282514684, "LaunchClientRpc");
            __registerRpc(1700458443u, __rpc_handler_1700458443, "MakeNoiseServerRpc");
            base.__initializeRpcs();
        }
        
        /// <summary>
        /// The handlers set the execution stage before calling the RPC method, which makes that
        /// method skip its send branch and run its body, then reset the stage afterwards.
        /// </summary>
        private static void __rpc_handler_1985376129(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((PcEvderelBehaviour)target).ActivateServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        
        private static void __rpc_handler_3794271611(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            // Reads the floats in the same order ActivateClientRpc wrote them; reordering either
            // side would swap overheat and explode.
            reader.ReadValueSafe(out float overheat);
            reader.ReadValueSafe(out float explode);
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PcEvderelBehaviour)target).ActivateClientRpc(overheat, explode);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        
        private static void __rpc_handler_217129023(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((PcEvderelBehaviour)target).DropServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        
        private static void __rpc_handler_3525580550(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            reader.ReadValueSafe(out float dropped);
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PcEvderelBehaviour)target).DropClientRpc(dropped);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        
        private static void __rpc_handler_2095134757(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((PcEvderelBehaviour)target).LaunchServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        
        private static void __rpc_handler_2282514684(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PcEvderelBehaviour)target).LaunchClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        
        private static void __rpc_handler_1700458443(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is not { IsListening: true }) return;
            
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((PcEvderelBehaviour)target).MakeNoiseServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        /// <summary>
        /// Returns the literal class name, which must be updated by hand if the class is renamed.
        /// </summary>
        protected internal override string __getTypeName()
        {
            return "PcEvderelBehaviour";
        }
    }
}
