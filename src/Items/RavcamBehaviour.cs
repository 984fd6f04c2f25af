/*
 * Implements a grabbable item that, when used, plays a random spring clip on every client and
 * shakes the user's camera; while held, it lowers the local player's quality through
 * LowQComponent. A use goes from the owner to SpringServerRpc, where the server picks a clip that
 * SpringClientRpc plays on all clients. The shake runs only on the using client, writing per-frame
 * deltas into PlayerControllerBPatch.CamUpDict. GrabItem and DiscardItem pair Downgrade with
 * Upgrade through hasBeenHeldByPlayer.
 */
using System.Collections;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using LCGarriDor.Patchers;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class RavcamBehaviour : GrabbableObject
{
    private AudioSource itemAudio;
    /// <summary>
    /// Time of the last accepted use; it is set at spawn, so the first use also waits a second.
    /// </summary>
    private float lastUse;
    /// <summary>
    /// Set when a live, controlled player grabs the item, so DiscardItem upgrades only after a grab
    /// that could have downgraded.
    /// </summary>
    private bool hasBeenHeldByPlayer;
    
    public override void Start()
    {
        base.Start();
        // Created in code as a fully 3D source with linear falloff from 3 to 20 units.
        itemAudio = gameObject.AddComponent<AudioSource>();
        itemAudio.spatialBlend = 1;
        itemAudio.dopplerLevel = 0.45f;
        itemAudio.spread = 40;
        itemAudio.rolloffMode = AudioRolloffMode.Linear;
        itemAudio.minDistance = 3;
        itemAudio.maxDistance = 20;
        lastUse = Time.time;
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        if (!IsOwner || !buttonDown || !playerHeldBy)
        {
            return;
        }

        // One-second cooldown between uses.
        if (Time.time - lastUse < 1)
        {
            return;
        }

        lastUse = Time.time;
        SpringServerRpc();
        // A 1 s shake with magnitude 30 and speed 15, run only on this owner client.
        StartCoroutine(CameraShakeCoroutine(1f, 30, 15f));
    }
    
    [ServerRpc(RequireOwnership = false)]
    public void SpringServerRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        if (__rpc_exec_stage != __RpcExecStage.Server && (NetworkManager.IsClient || NetworkManager.IsHost))
        {
            ServerRpcParams server_rpc_params = default;
            FastBufferWriter __buffer = __beginSendServerRpc(2935979782u, server_rpc_params, RpcDelivery.Reliable);
            __endSendServerRpc(ref __buffer, 2935979782u, server_rpc_params, RpcDelivery.Reliable);
        }
        if (__rpc_exec_stage != __RpcExecStage.Server || !NetworkManager.IsServer && !NetworkManager.IsHost)
        {
            return;
        }
        __rpc_exec_stage = __RpcExecStage.None;
        // The server picks the clip so every client plays the same one; only the pitch is
        // randomized per client.
        SpringClientRpc(UnityEngine.Random.Range(0, Assets.SpringClips.Count));
    }
    
    [ClientRpc]
    public void SpringClientRpc(int clip)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        if (__rpc_exec_stage != __RpcExecStage.Server && (NetworkManager.IsServer || NetworkManager.IsHost))
        {
            ClientRpcParams client_rpc_params = default;
            FastBufferWriter __buffer = __beginSendClientRpc(2116282694u, client_rpc_params, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(__buffer, clip);
            __endSendClientRpc(ref __buffer, 2116282694u, client_rpc_params, RpcDelivery.Reliable);
        }
        if (__rpc_exec_stage != __RpcExecStage.Server || !NetworkManager.IsClient && !NetworkManager.IsHost)
        {
            return;
        }
        __rpc_exec_stage = __RpcExecStage.None;
        itemAudio.pitch = Random.Range(0.9f, 1.1f);
        itemAudio.PlayOneShot(Assets.SpringClips[clip], 0.7f);
    }
    
    private IEnumerator CameraShakeCoroutine(float duration, float magnitude, float speed)
    {
        if (!playerHeldBy || playerHeldBy.isPlayerDead || !playerHeldBy.isPlayerControlled)
        {
            yield break;
        }

        float elapsed = 0f;

        float lastValue = 0f;
        while(elapsed < duration && playerHeldBy && !playerHeldBy.isPlayerDead && playerHeldBy.isPlayerControlled)
        {
            // The sine wave fades linearly to zero at the end of the duration. Example: elapsed
            // 0.1 gives sin(1.5) ≈ 0.997, times 30, times 0.9, ≈ 26.9.
            float dy = Mathf.Sin(elapsed * speed) * magnitude * ((duration - elapsed) / duration);
            // Stores the change since the last frame, so the summed deltas equal the current dy.
            // The loop ends early if the holder dies or loses control.
            PlayerControllerBPatch.CamUpDict[playerHeldBy.playerClientId] = dy - lastValue;
            lastValue = dy;
            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    public override void GrabItem()
    {
        base.GrabItem();
        if (playerHeldBy && !playerHeldBy.isPlayerDead && playerHeldBy.isPlayerControlled)
        {
            Downgrade();
            hasBeenHeldByPlayer = true;
        }
    }
    
    public override void DiscardItem()
    {
        base.DiscardItem();
        if (hasBeenHeldByPlayer)
        {
            Upgrade();
        }

        hasBeenHeldByPlayer = false;
    }

    /// <summary>
    /// Acts only on the machine of the player holding the item; the component is added once and
    /// reused on later grabs.
    /// </summary>
    private void Downgrade()
    {
        if (playerHeldBy != GameNetworkManager.Instance.localPlayerController)
        {
            return;
        }

        if (!playerHeldBy.gameObject.GetComponent<LowQComponent>())
        {
            playerHeldBy.gameObject.AddComponent<LowQComponent>();
        }

        StartCoroutine(DowngradeCoroutine(playerHeldBy));
    }

    /// <summary>
    /// Waits one physics step before calling DowngradeQuality on the component.
    /// </summary>
    private static IEnumerator DowngradeCoroutine(PlayerControllerB player)
    {
        yield return new WaitForFixedUpdate();
        player.gameObject.GetComponent<LowQComponent>().DowngradeQuality();
    }

    /// <summary>
    /// Always targets the local player controller, and does nothing if that player has no
    /// LowQComponent.
    /// </summary>
    private void Upgrade()
    {
        if (!hasBeenHeldByPlayer) return;
        var player = GameNetworkManager.Instance.localPlayerController;
        if (!player.gameObject.GetComponent<LowQComponent>())
        {
            return;
        }
        
        player.gameObject.GetComponent<LowQComponent>().UpgradeQuality();
    }

    /// <summary>
    /// These ids must match the ones sent in SpringServerRpc and SpringClientRpc.
    /// </summary>
    protected override void __initializeRpcs()
    {
        __registerRpc(2935979782u, __rpc_handler_2935979782, "SpringServerRpc");
        __registerRpc(2116282694u, __rpc_handler_2116282694, "SpringClientRpc");
        base.__initializeRpcs();
    }

    /// <summary>
    /// Sets the exec stage to Server so SpringServerRpc runs its body on the server instead of
    /// resending, then resets the stage.
    /// </summary>
    private static void __rpc_handler_2935979782(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening)
        {
            return;
        }
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((RavcamBehaviour)target).SpringServerRpc();
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    /// <summary>
    /// Reads the clip index first, then runs SpringClientRpc's body with the stage set to Server.
    /// </summary>
    private static void __rpc_handler_2116282694(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening)
        {
            return;
        }
        ByteUnpacker.ReadValueBitPacked(reader, out int clip);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((RavcamBehaviour)target).SpringClientRpc(clip);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

}
