/*
 * Makes a held item that reacts when the local player talks near it. Update polls the voice-chat
 * state, and once more than half a second passes after speech, it asks the server for a verdict.
 * The server accepts at most one request per 1.5 seconds, flips a coin for lie or truth and
 * broadcasts it. Each client then swaps the screen material and plays the matching clip in a
 * coroutine. isPlaying blocks overlapping playback, and hasActivated limits each stretch of speech
 * to one request from this client.
 */
using System.Collections;
using Dissonance;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;

namespace LCGarriDor.Items;

public class LieDetectorBehaviour : GrabbableObject
{
  /// <summary>
  /// First MeshRenderer among the children; SetMat swaps its second material slot to show the
  /// screen state.
  /// </summary>
  private MeshRenderer renderer;
  private AudioSource audioSource;
  /// <summary>
  /// Server-side time of the last accepted request, read only by the 1.5 s check in
  /// DetectLieServerRpc.
  /// </summary>
  private float lastDetect;
  /// <summary>
  /// True while a verdict's sound and lit screen are showing on this client.
  /// </summary>
  private bool isPlaying;
  /// <summary>
  /// Time of the last voice sample that passed the speaking and amplitude checks.
  /// </summary>
  private float lastPlayerSpeak;
  // Starts as triggered, so only speech heard after the item appears arms a result.
  private bool hasActivated = true;

  public override void Start()
  {
    base.Start();
    this.renderer = this.gameObject.GetComponentInChildren<MeshRenderer>();
    this.audioSource = this.gameObject.GetComponent<AudioSource>();
  }

  public override void Update()
  {
    base.Update();
    // A dead local player, or one who is not holding it, is 6 or more units away and lacks line of
    // sight, neither tracks speech nor sends requests.
    if (!this.CanLocalPlayerActivateItem())
      return;
    this.UpdatePlayerVoiceStatus();
    // A request goes out only after more than 0.5 s of silence, outside playback, and while a
    // player holds the item. For example, if speech stops at t=10.0, the first frame after t=10.5
    // sends the request.
    if (Time.time - this.lastPlayerSpeak <= 0.5 || this.isPlaying || this.hasActivated || !this.heldByPlayerOnServer)
      return;
    this.DetectLieServerRpc();
    // Set right after sending so one stretch of speech yields one request; the next speech sample
    // clears it.
    this.hasActivated = true;
  }

  private bool CanLocalPlayerActivateItem()
  {
    PlayerControllerB local = GameNetworkManager.Instance.localPlayerController;
    if (local == null || local.isPlayerDead)
      return false;
    // Holding it, being closer than 6 units, or passing HasLineOfSightToPosition is each enough.
    return this.playerHeldBy == local || Vector3.Distance(local.transform.position, this.transform.position) < 6.0 || local.HasLineOfSightToPosition(this.transform.position, 360f, 15, -1f, -1);
  }

  private void UpdatePlayerVoiceStatus()
  {
    // Requires a live local player and a voice chat module.
    if (!(GameNetworkManager.Instance != null && GameNetworkManager.Instance.localPlayerController != null && !GameNetworkManager.Instance.localPlayerController.isPlayerDead) || StartOfRound.Instance.voiceChatModule == null)
      return;
    DissonanceComms instance = StartOfRound.Instance.voiceChatModule;
    if (instance.IsMuted || !instance.enabled)
      return;
    VoicePlayerState voicePlayerState = instance.FindPlayer(instance.LocalPlayerName);
    // Counts as speech only when the local player is unmuted and reported as speaking with
    // amplitude above 0.1.
    if (voicePlayerState == null || !voicePlayerState.IsSpeaking || voicePlayerState.Amplitude <= 0.1f)
      return;
    this.lastPlayerSpeak = Time.time;
    this.hasActivated = false;
  }

  private void SetMat(bool on, bool lie)
  {
    // Unity's materials getter returns a copy of the array, so it is edited and assigned back;
    // index 1 needs at least two material slots.
    Material[] materials = this.renderer.materials;
    // Off always shows ScreenOffMat; on shows WrongMat for a lie and RightMat otherwise.
    materials[1] = !on ? Assets.ScreenOffMat : (lie ? Assets.WrongMat : Assets.RightMat);
    this.renderer.materials = materials;
  }

  private IEnumerator DetectLieCoroutine(bool lie)
  {
    // A verdict that arrives during playback is dropped, not queued.
    if (this.isPlaying)
      yield break;
    this.isPlaying = true;
    AudioClip clip = lie ? Assets.WrongClip : Assets.RightClip;
    this.SetMat(true, lie);
    this.audioSource.PlayOneShot(clip);
    // The screen stays lit for the clip length plus 0.3 s before turning off and allowing the next
    // verdict.
    yield return new WaitForSeconds(clip.length + 0.3f);
    this.SetMat(false, lie);
    this.isPlaying = false;
  }

            /// <summary>
            /// Any client may call this, since ownership is not required, and it carries no data;
            /// on the server it applies the time limit and picks the verdict.
            /// </summary>
            [ServerRpc(RequireOwnership = false)]
            private void DetectLieServerRpc()
            {
                NetworkManager networkManager = base.NetworkManager;
                if ((object)networkManager != null && networkManager.IsListening)
                {
                    if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsClient || networkManager.IsHost))
                    {
                        ServerRpcParams serverRpcParams = default(ServerRpcParams);
                        FastBufferWriter bufferWriter = __beginSendServerRpc(3354180293u, serverRpcParams, RpcDelivery.Reliable);
                        __endSendServerRpc(ref bufferWriter, 3354180293u, serverRpcParams, RpcDelivery.Reliable);
                    }
                    if (__rpc_exec_stage == __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
                    {
                        __rpc_exec_stage = __RpcExecStage.Send;
                        // Requests within 1.5 s of the last accepted one are ignored, so several
                        // clients requesting at once produce a single verdict.
                        if (Time.time - lastDetect < 1.5)
                            return;
                        lastDetect = Time.time;
                        // Random.value < 0.5 gives an even chance of a lie, and the same result
                        // goes to every client.
                        DetectLieClientRpc(Random.value < 0.5);
                    }
                }
            }

            /// <summary>
            /// The server writes lie and sends it; each client running it in the Execute stage
            /// starts the coroutine.
            /// </summary>
            [ClientRpc]
            private void DetectLieClientRpc(bool lie)
            {
                NetworkManager networkManager = base.NetworkManager;
                if ((object)networkManager != null && networkManager.IsListening)
                {
                    if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
                    {
                        ClientRpcParams clientRpcParams = default(ClientRpcParams);
                        FastBufferWriter bufferWriter = __beginSendClientRpc(1608259601u, clientRpcParams, RpcDelivery.Reliable);
                        bufferWriter.WriteValueSafe(in lie);
                        __endSendClientRpc(ref bufferWriter, 1608259601u, clientRpcParams, RpcDelivery.Reliable);
                    }
                    if (__rpc_exec_stage == __RpcExecStage.Execute && (networkManager.IsClient || networkManager.IsHost))
                    {
                        __rpc_exec_stage = __RpcExecStage.Send;
                        StartCoroutine(DetectLieCoroutine(lie));
                    }
                }
            }

        protected override void __initializeVariables() { base.__initializeVariables(); }
        protected override void __initializeRpcs()
        {
            __registerRpc(3354180293u, __rpc_handler_3354180293, "DetectLieServerRpc");
            __registerRpc(1608259601u, __rpc_handler_1608259601, "DetectLieClientRpc");
            base.__initializeRpcs();
        }
        /// <summary>
        /// Server receiver: there is no payload, so it only sets Execute, runs the method and
        /// restores Send.
        /// </summary>
        private static void __rpc_handler_3354180293(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                target.__rpc_exec_stage = __RpcExecStage.Execute;
                ((LieDetectorBehaviour)target).DetectLieServerRpc();
                target.__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Client receiver: reads lie and runs DetectLieClientRpc in the Execute stage.
        /// </summary>
        private static void __rpc_handler_1608259601(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out bool lie);
                target.__rpc_exec_stage = __RpcExecStage.Execute;
                ((LieDetectorBehaviour)target).DetectLieClientRpc(lie);
                target.__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        protected internal override string __getTypeName() => nameof (LieDetectorBehaviour);
}
