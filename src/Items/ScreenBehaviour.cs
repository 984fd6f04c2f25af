/*
 * Turns a noisemaker item into a screen that plays a random video clip for everyone when its owner
 * uses it. The owner's request goes through an owner-only server RPC. While this peer's shared
 * clipPlayingGlobal flag is set, the request is refused; otherwise the server picks one clip index
 * and sends it to all clients, so each plays the same clip. Each client runs a coroutine that
 * lights the screen and plays a transition, the chosen clip and a closing transition before
 * turning the screen off. While the video plays, the owner asks the server to emit a noise every
 * 1.5 seconds, and the use cooldown is held at 10 seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Video;
using LCGarriDor.AssetLoader;

namespace LCGarriDor.Items
{
    public class ScreenBehaviour : NoisemakerProp
    {
        VideoPlayer player;
        AudioSource audioSource;
        Material offMaterial;
        Material onMaterial;
        MeshRenderer renderer;

        /// <summary>
        /// playingClip belongs to one screen. clipPlayingGlobal is static, so every screen on this
        /// peer shares it, and while it is set the server starts no other clip.
        /// </summary>
        bool playingClip;
        static bool clipPlayingGlobal;
        /// <summary>
        /// Time of the last noise request. It is set in Start, so the first noise comes no sooner
        /// than 1.5 s after start.
        /// </summary>
        float lastEmit;


        public override void Start()
        {
            base.Start();
            floorYRot = -1;
            offMaterial = Assets.ScreenOffMat;
            onMaterial = Assets.ScreenOnMat;
            renderer = gameObject.GetComponentInChildren<MeshRenderer>();
            player = gameObject.GetComponent<VideoPlayer>();
            audioSource = gameObject.GetComponent<AudioSource>();
            // Routes the video's first audio track to the item's AudioSource; this routing is
            // repeated before each playback.
            player.SetTargetAudioSource(0, audioSource);

            lastEmit = Time.time;
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            // Base handling is not called. A press is ignored on non-owners, on button release and
            // while this screen is playing.
            if (!IsOwner || !buttonDown || playingClip) return;
            UseItemServerRpc();
        }

        public override void Update()
        {
            base.Update();
            // Recomputed every frame: 10 s during playback and 0 otherwise.
            useCooldown = playingClip ? 10f : 0f;

            // Noise is requested only by the owner, at most once per 1.5 s, and only while the
            // VideoPlayer is playing, transitions included.
            if (!IsOwner || (Time.time - lastEmit < 1.5f) || !player.isPlaying) return;

            lastEmit = Time.time;
            MakeNoiseServerRpc();
        }

        public override void OnNetworkDespawn()
        {
            // A screen that goes while its clip plays no longer holds back the other screens.
            if (playingClip) clipPlayingGlobal = false;
            base.OnNetworkDespawn();
        }

        private void SetAudioSource() => player.SetTargetAudioSource(0, audioSource);

        private void SetOn(bool on)
        {
            // Edits a copy of the shared material array, swaps only slot 1 and writes the array
            // back, so the renderer needs at least two materials.
            Material[] mats = renderer.sharedMaterials;
            mats[1] = on ? onMaterial : offMaterial;
            renderer.sharedMaterials = mats;
        }

        private float PlayClip(VideoClip clip)
        {
            player.clip = clip;
            player.Play();
            // Returns the clip length in seconds so the coroutine can wait it out.
            return (float)clip.length;
        }

        private IEnumerator PlayClipCoroutine(int clipIndex)
        {
            // A screen that is already playing ignores a second start. Otherwise both flags are
            // set before the first yield, so later presses and server requests see them at once.
            if (player.isPlaying) yield break;
            clipPlayingGlobal = true;
            playingClip = true;

            SetAudioSource();
            PlayClip(Assets.TransitionClip);
            SetOn(true);

            yield return new WaitForSeconds(0.5f);

            // After the 0.5 s opening transition with the screen lit, the chosen clip replaces it.
            float clipLength = PlayClip(Assets.ScreenClips[clipIndex]);

            yield return new WaitForSeconds(clipLength);

            PlayClip(Assets.TransitionClip);
            // The closing transition starts 1 second in and is stopped after 0.5 s.
            player.time = 1.0;

            yield return new WaitForSeconds(0.5f);

            player.Stop();
            SetOn(false);

            // Both flags clear only after the whole sequence, which takes about the clip length
            // plus 1 second.
            playingClip = false;
            clipPlayingGlobal = false;
        }

        [ServerRpc]
        public void UseItemServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ServerRpcParams serverRpcParams = default(ServerRpcParams);

                if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
                {
                    // Ownership is checked here on the caller side and again by the handler
                    // against the sender id, so only the owner's request is acted on.
                    if (base.OwnerClientId != networkManager.LocalClientId)
                    {
                        if (networkManager.LogLevel <= LogLevel.Normal) Debug.LogError("Only the owner can invoke a ServerRpc that requires ownership!");
                        return;
                    }
                    bufferWriter = __beginSendServerRpc(2228565840u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 2228565840u, serverRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;

                    // The server refuses while its own static flag shows any screen playing.
                    if (clipPlayingGlobal) return;
                    // The index is drawn once on the server, from 0 to Count - 1 because the int
                    // upper bound is excluded, and the same index is sent to all clients.
                    UseItemClientRpc(UnityEngine.Random.Range(0, Assets.ScreenClips.Count));
                }
            }
        }

        [ClientRpc]
        public void UseItemClientRpc(int clipIndex)
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ClientRpcParams clientRpcParams = default(ClientRpcParams);

                if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
                {
                    bufferWriter = __beginSendClientRpc(1973350668u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, clipIndex);
                    __endSendClientRpc(ref bufferWriter, 1973350668u, clientRpcParams, RpcDelivery.Reliable);
                }

                if (__rpc_exec_stage == __RpcExecStage.Execute && (networkManager.IsClient || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;
                    // Each client plays the sequence in its own coroutine, so the timing runs
                    // locally on every peer.
                    StartCoroutine(PlayClipCoroutine(clipIndex));
                }
            }
        }

        [ServerRpc]
        public void MakeNoiseServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ServerRpcParams serverRpcParams = default(ServerRpcParams);

                if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
                {
                    if (base.OwnerClientId != networkManager.LocalClientId)
                    {
                        if (networkManager.LogLevel <= LogLevel.Normal) Debug.LogError("Only the owner can invoke a ServerRpc that requires ownership!");
                        return;
                    }
                    bufferWriter = __beginSendServerRpc(3169674148u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 3169674148u, serverRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;
                    // Noise range 17 and loudness 0.6 at the screen's position, repeated by Update
                    // while the video plays.
                    RoundManager.Instance.PlayAudibleNoise(base.transform.position, 17f, 0.6f);
                }
            }
        }

        [RuntimeInitializeOnLoadMethod]
        internal static void InitializeRPCS_ScreenBehaviour()
        {
            // Three handlers are registered at load, and their keys must equal the ids used in the
            // send calls.
            NetworkManager.__rpc_func_table[2228565840u] = __rpc_handler_2228565840;
            NetworkManager.__rpc_func_table[1973350668u] = __rpc_handler_1973350668;
            NetworkManager.__rpc_func_table[3169674148u] = __rpc_handler_3169674148;
        }

        private static void __rpc_handler_2228565840(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            // Requests whose sender is not the current owner are dropped before the method is
            // rerun in the Server stage.
            if (rpcParams.Server.Receive.SenderClientId != target.OwnerClientId)
            {
                if (networkManager.LogLevel <= LogLevel.Normal) Debug.LogError("Only the owner can invoke a ServerRpc that requires ownership!");
                return;
            }
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((ScreenBehaviour)target).UseItemServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_1973350668(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            // Reads the clip index that the send side of UseItemClientRpc wrote.
            ByteUnpacker.ReadValueBitPacked(reader, out int clipIndex);
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((ScreenBehaviour)target).UseItemClientRpc(clipIndex);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_3169674148(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            if (rpcParams.Server.Receive.SenderClientId != target.OwnerClientId)
            {
                if (networkManager.LogLevel <= LogLevel.Normal) Debug.LogError("Only the owner can invoke a ServerRpc that requires ownership!");
                return;
            }
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((ScreenBehaviour)target).MakeNoiseServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
    }
}
