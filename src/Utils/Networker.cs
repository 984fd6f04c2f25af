/*
 * Relays gameplay effects between peers. Usually a client calls a ServerRpc, the server or host
 * checks the player index (most of them do) and rebroadcasts a ClientRpc, and each peer then
 * applies the effect locally by reusing or adding a component on the player and starting a
 * coroutine. Every RPC method has two roles chosen by __rpc_exec_stage: called directly, it writes
 * its arguments and sends them; re-entered from its static handler, it runs its body.
 * __initializeRpcs binds each numeric id to its handler, so the id written when sending must equal
 * the id registered. Two Harmony postfixes set the object up: Init registers the prefab once, and
 * SpawnNetHandler spawns it on the host, after which OnNetworkSpawn publishes Instance.
 */
using System.Collections;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using LCGarriDor.Patchers;
using LCGarriDor.UI;
using LCTarrotCard.Items;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LCGarriDor.Utils;

/// <summary>
/// Marks the class so Harmony scans it for the patch methods Init and SpawnNetHandler declared
/// further down.
/// </summary>
[HarmonyPatch]
public class Networker : NetworkBehaviour
{
    /// <summary>
    /// Network prefab that Init loads and registers, and that SpawnNetHandler instantiates. It is
    /// static, so it is loaded only once, and Init's null check keeps it from being registered
    /// twice.
    /// </summary>
    private static GameObject _networkPrefab;

    /// <summary>
    /// Set while a spawned Networker exists on this peer and cleared on despawn, so callers may see
    /// null before the first spawn and between rounds.
    /// </summary>
    public static Networker Instance { get; private set; }

    public override void OnNetworkSpawn()
    {
        // OnNetworkSpawn runs on the host and on every client that receives the replicated object,
        // so each peer publishes its own copy here.
        Instance = this;
        base.OnNetworkSpawn();
    }

    public override void OnNetworkDespawn()
    {
        // Clears only when this object is still the published one, so a newer instance that
        // spawned before this one despawns keeps its reference.
        if (Instance == this) Instance = null;
        base.OnNetworkDespawn();
    }

    /// <summary>
    /// RequireOwnership = false lets any client invoke the RPC even though the server owns the
    /// spawned object.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void NScareServerRpc(int playerToScare)
    {
        NetworkManager networkManager = base.NetworkManager;
        // Does nothing when networking is not running, for example after the session has shut
        // down.
        if (networkManager == null || !networkManager.IsListening) return;
        // Send stage on a client or host: serialize the argument and transmit it. The body below
        // does not run on this call, because the stage is still Send.
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            // The id passed here must equal the one registered for __rpc_handler_1378493341, or
            // the receiver cannot route the message.
            FastBufferWriter writer = __beginSendServerRpc(1378493341u, serverRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerToScare);
            __endSendServerRpc(ref writer, 1378493341u, serverRpcParams, RpcDelivery.Reliable);
        }

        // The body runs only when the handler re-entered this method with stage Server on the
        // server or host.
        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        // Resetting the stage before the body lets a nested RPC call, such as NScareClientRpc
        // below, take its sending path instead of being treated as already received.
        __rpc_exec_stage = __RpcExecStage.None;
        // The index comes from a client, so it is range-checked before being broadcast. The client
        // side indexes allPlayerScripts with it directly.
        if (!IsPlayerIndex(playerToScare)) return;
        // Broadcasts to all clients. Each receiver decides locally whether the effect applies to
        // it.
        NScareClientRpc(playerToScare);
    }

    [ClientRpc]
    public void NScareClientRpc(int playerToScare)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(2896976942u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerToScare);
            __endSendClientRpc(ref writer, 2896976942u, clientRpcParams, RpcDelivery.Reliable);
        }

        // Execute stage, reached only through __rpc_handler_2896976942 on a client or host.
        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerToScare];
        // Only the peer that owns the targeted player, and only while that player is controlled
        // and alive, shows the scare, so the effect stays local to one screen.
        if (!player.IsOwner || !player.isPlayerControlled || player.isPlayerDead) return;
        // The coroutine is started on this Networker, so destroying the Networker also drops a
        // scare that is still pending.
        StartCoroutine(WaitAndScare());
    }

    [ServerRpc(RequireOwnership = false)]
    public void SpectrumServerRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(1751953266u, serverRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendServerRpc(ref writer, 1751953266u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        if (!IsPlayerIndex(playerId)) return;
        // The server picks the clip index once and sends it, so every peer plays the same track.
        // The integer Random.Range excludes its upper bound: with 3 musics the index is 0, 1 or 2.
        SpectrumClientRpc(playerId, Random.Range(0, Assets.SpectrumMusics.Count));
    }

    [ClientRpc]
    public void SpectrumClientRpc(int playerId, int clip)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(4180565523u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            BytePacker.WriteValueBitPacked(writer, clip);
            __endSendClientRpc(ref writer, 4180565523u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerId];
        // Skips players who are not controlled or are already dead. Every peer applies the same
        // check against its own copy of the player.
        if (!player.isPlayerControlled || player.isPlayerDead) return;

        // Reuses the player's SpectrumComponent or attaches one the first time. After AddComponent
        // it is fetched again, so spectrum refers to the attached instance.
        SpectrumComponent spectrum = player.GetComponent<SpectrumComponent>();
        if (spectrum == null)
        {
            player.gameObject.AddComponent<SpectrumComponent>();
            spectrum = player.GetComponent<SpectrumComponent>();
        }

        // A player already playing is left alone, so repeated requests do not stack overlapping
        // music.
        if (spectrum.IsPlaying()) return;
        // Runs the coroutine on the player rather than on the Networker. PlayingCoroutine waits
        // one fixed-update step before PlayMusic, instead of playing in the same call that may
        // have just created the component.
        player.StartCoroutine(PlayingCoroutine(spectrum, clip));
    }


    [ServerRpc(RequireOwnership = false)]
    public void RotateServerRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(581288842u, serverRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendServerRpc(ref writer, 581288842u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // Only the player index is validated. The rotation itself carries no parameters.
        if (!IsPlayerIndex(playerId)) return;
        RotateClientRpc(playerId);
    }

    [ClientRpc]
    public void RotateClientRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(2509764208u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendClientRpc(ref writer, 2509764208u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerId];
        if (!player.isPlayerControlled || player.isPlayerDead) return;

        // Reuses the existing RotateComponent or adds one. Unlike the spectrum path, nothing is
        // checked before starting, so every call starts the rotation again.
        RotateComponent rot = player.GetComponent<RotateComponent>();
        if (rot == null) rot = player.gameObject.AddComponent<RotateComponent>();
        // StartRotatingCoroutine is an instance method, yet it runs on the player's coroutine
        // host, so its lifetime follows the player object.
        player.StartCoroutine(StartRotatingCoroutine(rot));
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayRotateClipServerRpc(int playerId, int clipId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(3337105690u, serverRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            BytePacker.WriteValueBitPacked(writer, clipId);
            __endSendServerRpc(ref writer, 3337105690u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        if (!IsPlayerIndex(playerId)) return;
        // Passes the caller's clipId through unchanged. Only the player index is checked here.
        PlayRotateClipClientRpc(playerId, clipId);
    }

    [ClientRpc]
    public void PlayRotateClipClientRpc(int playerId, int clipId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(4253895879u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            BytePacker.WriteValueBitPacked(writer, clipId);
            __endSendClientRpc(ref writer, 4253895879u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerId];
        if (!player.isPlayerControlled || player.isPlayerDead) return;
        // Same get-or-add pattern as the spectrum path, so a clip request can arrive before any
        // rotation request and still find a component.
        RotateComponent rotate = player.GetComponent<RotateComponent>();
        if (rotate == null)
        {
            player.gameObject.AddComponent<RotateComponent>();
            rotate = player.GetComponent<RotateComponent>();
        }

        // PlayingRotateCoroutine defers PlayClip by one fixed-update step.
        player.StartCoroutine(PlayingRotateCoroutine(rotate, clipId));
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayStomachacheClipServerRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(1382913387u, serverRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendServerRpc(ref writer, 1382913387u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        if (!IsPlayerIndex(playerId)) return;
        // Forwards only the index. The clip is chosen on each receiving peer, not here.
        PlayStomachacheClipClientRpc(playerId);
    }

    [ClientRpc]
    public void PlayStomachacheClipClientRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(598479981u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendClientRpc(ref writer, 598479981u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // Each peer picks its own random stomachache clip, so different peers can hear different
        // clips, unlike the spectrum path where the server chooses. The player's alive and
        // controlled flags are not consulted here.
        StartOfRound.Instance.allPlayerScripts[playerId].movementAudio.PlayOneShot(Assets.StomachacheClips[Random.Range(0, Assets.StomachacheClips.Count)]);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SpawnKKItemServerRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(1770519305u, serverRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendServerRpc(ref writer, 1770519305u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        if (!IsPlayerIndex(playerId)) return;
        // Spawn point is half a unit above the player's position.
        Vector3 pos = StartOfRound.Instance.allPlayerScripts[playerId].transform.position + new Vector3(0, 0.5f, 0);
        // The item is parented under RoundManager's spawnedScrapContainer, alongside the other
        // spawned scrap.
        GameObject prefab = Object.Instantiate(Assets.KkItem.spawnPrefab, pos, Quaternion.identity,
            RoundManager.Instance.spawnedScrapContainer);
        // Resets the fall timer before spawning, so FallToGround starts a fresh drop.
        prefab.GetComponent<GrabbableObject>().fallTime = 0f;
        // Spawn replicates the item to every client. It has to happen before the client RPC below,
        // so receivers can see the item.
        prefab.GetComponent<NetworkObject>().Spawn();
        prefab.GetComponent<GrabbableObject>().FallToGround(true, true);
        // Random.Range(0, 2) yields 0 or 1, and the receivers use it to index FartClips, so only
        // the first two clips can be chosen. The server draws it once, so all peers hear the same
        // clip.
        SpawnKKItemClientRpc(Random.Range(0, 2), playerId);
    }

    [ClientRpc]
    public void SpawnKKItemClientRpc(int clipNbr, int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(2390029724u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, clipNbr);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendClientRpc(ref writer, 2390029724u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerId];
        if (!player.isPlayerControlled || player.isPlayerDead) return;
        // Plays the server-chosen clip through the player's movement audio source on every peer
        // where the player is alive and controlled.
        player.movementAudio.PlayOneShot(Assets.FartClips[clipNbr]);
    }

    [ServerRpc(RequireOwnership = false)]
    public void UseShieldServerRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(1853947787u, serverRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendServerRpc(ref writer, 1853947787u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        if (!IsPlayerIndex(playerId)) return;
        // Only players with an entry in PlayerControllerBPatch.ShieldDict, keyed by the index cast
        // to uint, get the shield. For example, playerId 2 looks up key 2u, and without that key
        // nothing is broadcast.
        if (!PlayerControllerBPatch.ShieldDict.ContainsKey((uint)playerId)) return;
        UseShieldClientRpc(playerId);
    }


    [ClientRpc]
    public void UseShieldClientRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(100655894u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendClientRpc(ref writer, 100655894u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerId];
        // Raises health to at least 20: a player at 5 goes to 20, and a player at 60 keeps 60.
        if (player.health < 20) player.health = 20;
        // Every peer clears the dead flag and the critical-injury state on its own copy of the
        // player, so all copies agree after the shield triggers.
        player.isPlayerDead = false;
        player.MakeCriticallyInjured(false);

        // Only the owning peer refreshes the HUD, because the health UI shows the local player.
        if (!player.IsOwner) return;
        HUDManager.Instance.UpdateHealthUI(player.health, false);
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayJsuisouClipServerRpc(ulong cardId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(1697811556u, serverRpcParams, RpcDelivery.Reliable);
            // cardId is the NetworkObjectId of a tarot deck. It is written as a bit-packed ulong
            // and read back as a ulong by the handler.
            BytePacker.WriteValueBitPacked(writer, cardId);
            __endSendServerRpc(ref writer, 1697811556u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // Rebroadcasts the id as received. Each client resolves it against its own objects.
        PlayJsuisouClipClientRpc(cardId);
    }

    [ClientRpc]
    public void PlayJsuisouClipClientRpc(ulong cardId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(1923514367u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, cardId);
            __endSendClientRpc(ref writer, 1923514367u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;

        // Scans every TarotDeckBaseBehaviour in the scene for the one whose NetworkObjectId equals
        // cardId. The Unity null and bool checks skip destroyed objects and ones with no
        // NetworkObject.
        TarotDeckBaseBehaviour tarot = Object.FindObjectsOfType<TarotDeckBaseBehaviour>().FirstOrDefault(tarotBehaviour => 
            tarotBehaviour != null && tarotBehaviour.gameObject && tarotBehaviour.gameObject.GetComponent<NetworkObject>() 
            && tarotBehaviour.gameObject.GetComponent<NetworkObject>().NetworkObjectId == cardId);
        // An id that matches no deck on this peer is ignored.
        if (tarot == null) return;

        AudioSource tarotAudioSource = tarot.GetComponent<AudioSource>();
        // Plays through the deck's own AudioSource, if it has one, so the sound comes from the
        // card.
        if(tarotAudioSource != null) tarotAudioSource.PlayOneShot(Assets.JeSuisOuClip);
    }

    /// <summary>
    /// Has no server counterpart, so only the server or host can trigger it, as with any ClientRpc.
    /// The id lookup is the same as in PlayJsuisouClipClientRpc.
    /// </summary>
    [ClientRpc]
    public void PlayPlusTardClipClientRpc(ulong cardId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(4188667060u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, cardId);
            __endSendClientRpc(ref writer, 4188667060u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;

        TarotDeckBaseBehaviour tarot = Object.FindObjectsOfType<TarotDeckBaseBehaviour>().FirstOrDefault(tarotBehaviour => 
            tarotBehaviour != null && tarotBehaviour.gameObject && tarotBehaviour.gameObject.GetComponent<NetworkObject>() 
            && tarotBehaviour.gameObject.GetComponent<NetworkObject>().NetworkObjectId == cardId);
        if (tarot == null) return;

        AudioSource tarotAudioSource = tarot.GetComponent<AudioSource>();
        if(tarotAudioSource != null) tarotAudioSource.PlayOneShot(Assets.PlusTardClip);
    }

    /// <summary>
    /// Server-only trigger. On each peer it starts the disco on a living, controlled player, adding
    /// a DiscoComponent the first time.
    /// </summary>
    [ClientRpc]
    public void DiscoStartClientRpc(int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(1698518334u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendClientRpc(ref writer, 1698518334u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerId];
        if (!player.isPlayerControlled || player.isPlayerDead) return;

        DiscoComponent comp = player.GetComponent<DiscoComponent>();
        if (comp == null) comp = player.gameObject.AddComponent<DiscoComponent>();

        // StartDiscoCoroutine waits one fixed-update step before calling StartDisco.
        player.StartCoroutine(StartDiscoCoroutine(comp));
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayFauxServerRpc(Vector3 pos)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(33152235u, serverRpcParams, RpcDelivery.Reliable);
            // A Vector3 is written with WriteValueSafe rather than bit-packed, and the handler
            // reads it back with ReadValueSafe.
            writer.WriteValueSafe(ref pos);
            __endSendServerRpc(ref writer, 33152235u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // The position is forwarded unchanged and unchecked.
        PlayFauxClientRpc(pos);
    }

    [ClientRpc]
    public void PlayFauxClientRpc(Vector3 pos)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(3924250863u, clientRpcParams, RpcDelivery.Reliable);
            writer.WriteValueSafe(ref pos);
            __endSendClientRpc(ref writer, 3924250863u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // The work is done by the WaitAndPlay coroutine from PlayerControllerBPatch, run on this
        // Networker with the given position.
        StartCoroutine(PlayerControllerBPatch.WaitAndPlay(pos));
    }

    /// <summary>
    /// playerID is compared against playerClientId, not used as an array index, so it works even
    /// when client ids and array slots differ.
    /// </summary>
    [ClientRpc]
    public void PlayerDieClientRpc(ulong playerID)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(2062733587u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerID);
            __endSendClientRpc(ref writer, 2062733587u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB[] allPlayerScripts = StartOfRound.Instance.allPlayerScripts;
        foreach (PlayerControllerB player in allPlayerScripts)
        {
            // Only the peer that owns the matching player calls KillPlayer, so the death is
            // carried out once by the owner rather than on every peer.
            if (player.playerClientId == playerID && player.IsOwner)
                player.KillPlayer(Vector3.zero, true, CauseOfDeath.Kicking);
        }
    }
    
    /// <summary>
    /// Sent by the server after spawning a scrap item, carrying the item reference, its value and
    /// its drop start point.
    /// </summary>
    [ClientRpc]
    public void FinishItemSpawningClientRpc(NetworkObjectReference netRef, int scrapValue, Vector3 startPos)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(1602885741u, clientRpcParams, RpcDelivery.Reliable);
            writer.WriteValueSafe(in netRef, default);
            BytePacker.WriteValueBitPacked(writer, scrapValue);
            writer.WriteValueSafe(ref startPos);
            __endSendClientRpc(ref writer, 1602885741u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // The work is deferred to a coroutine, because the item's spawn may not have reached this
        // client yet when the RPC arrives.
        StartCoroutine(WaitForItemToSpawnOnClient(netRef, scrapValue, startPos));
    }

    /// <summary>
    /// Polls every 0.1 s for up to 8 s until the reference resolves on this client, about 80
    /// attempts. If it never resolves, networkObject stays null and the coroutine stops.
    /// </summary>
    private static IEnumerator WaitForItemToSpawnOnClient(NetworkObjectReference netRef, int scrapValue, Vector3 startPos)
    {
        NetworkObject networkObject = null;
        var startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < 8f && !netRef.TryGet(out networkObject))
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The timeout expired without the item appearing, so nothing is changed.
        if (networkObject == null) yield break;
        // Waits to the end of the frame so the newly resolved object has finished its own setup
        // before its state is overwritten below.
        yield return new WaitForEndOfFrame();
        GrabbableObject obj = networkObject.GetComponent<GrabbableObject>();
        // Applies the server's scrap value, then resets the fall state so the item drops from
        // startPos to the floor point computed below it.
        obj.SetScrapValue(scrapValue);
        obj.targetFloorPosition = obj.GetItemFloorPosition(startPos);
        obj.startFallingPosition = startPos;
        obj.fallTime = 0;
        obj.hasHitGround = false;
        obj.reachedFloorTarget = false;
    }

    /// <summary>
    /// Polls every 0.5 s for up to 5 s, about 10 checks, until the component reports its clip
    /// ready. If the clip still is not ready after that, playback is skipped.
    /// </summary>
    private static IEnumerator StartMusicCoroutine(MusicPlayComponent component)
    {
        var startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < 5f && !component.IsAudioClipReady())
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (!component.IsAudioClipReady()) yield break;
        // Once the clip is ready, BeginPlay waits for the next fixed-update step.
        yield return new WaitForFixedUpdate();
        component.BeginPlay();
    }
    
    /// <summary>
    /// The single fixed-update wait in this and the next helpers separates starting the effect from
    /// the call that may have just added the component.
    /// </summary>
    private static IEnumerator StartDiscoCoroutine(DiscoComponent disco)
    {
        yield return new WaitForFixedUpdate();
        disco.StartDisco();
    }

    private static IEnumerator PlayingRotateCoroutine(RotateComponent rot, int clip)
    {
        yield return new WaitForFixedUpdate();
        rot.PlayClip(clip);
    }

    private static IEnumerator PlayingCoroutine(SpectrumComponent spec, int clip)
    {
        yield return new WaitForFixedUpdate();
        spec.PlayMusic(clip);
    }

    /// <summary>
    /// Unlike its neighbours, this helper is an instance method, though it uses no instance state.
    /// </summary>
    private IEnumerator StartRotatingCoroutine(RotateComponent rotateComponent)
    {
        yield return new WaitForFixedUpdate();
        rotateComponent.StartRotating();
    }

    /// <summary>
    /// Waits a random 1 to 120 seconds, then shows the jumpscare by taking the Jumpscare component
    /// from the JumpscareObj asset. If that component is missing, nothing is shown.
    /// </summary>
    private static IEnumerator WaitAndScare()
    {
        yield return new WaitForSeconds(Random.Range(1f, 120f));
        Jumpscare jumpscare = Assets.JumpscareObj.GetComponent<Jumpscare>();
        jumpscare?.PlayOnScreen();
    }

    /// <summary>
    /// Range check used by the server RPCs: false when the player array is null, or when the index
    /// is negative or at least the array length. For example, with 4 players, 3 passes and 4 fails.
    /// </summary>
    private static bool IsPlayerIndex(int playerId)
    {
        PlayerControllerB[] players = StartOfRound.Instance.allPlayerScripts;
        return players != null && playerId >= 0 && playerId < players.Length;
    }
    
    /// <summary>
    /// Server-only trigger. playerClientId is used here as an index into allPlayerScripts.
    /// </summary>
    [ClientRpc]
    public void BarkClientRpc(int playerClientId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(189992812u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, playerClientId);
            __endSendClientRpc(ref writer, 189992812u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerClientId];
        if (!player.isPlayerControlled || player.isPlayerDead) return;
        // A player who already has BarkFartComponent has it re-enabled instead of getting a second
        // copy. Otherwise a new one is attached below.
        BarkFartComponent barkFart = player.GetComponent<BarkFartComponent>();
        if (barkFart != null)
        {
            barkFart.Enable();
            return;
        }

        player.gameObject.AddComponent<BarkFartComponent>();
        player.GetComponent<BarkFartComponent>();
    }

    [ServerRpc(RequireOwnership = false)]
    public void BarkFartServerRpc(bool bark, int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(4192664856u, serverRpcParams, RpcDelivery.Reliable);
            // The bool is written with WriteValueSafe and the player id bit-packed, the same order
            // the handler reads them.
            writer.WriteValueSafe(in bark);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendServerRpc(ref writer, 4192664856u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // Forwarded without checking the index.
        BarkFartClientRpc(bark, playerId);
    }

    [ClientRpc]
    public void BarkFartClientRpc(bool bark, int playerId)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(1116605988u, clientRpcParams, RpcDelivery.Reliable);
            writer.WriteValueSafe(in bark);
            BytePacker.WriteValueBitPacked(writer, playerId);
            __endSendClientRpc(ref writer, 1116605988u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerId];
        // bark picks BarkClip when true and FartClip when false. The random 0.75 to 1.25 is
        // PlayOneShot's volume scale, so repeats vary in loudness.
        player.movementAudio.PlayOneShot(bark ? Assets.BarkClip : Assets.FartClip, Random.Range(0.75f, 1.25f));
    }

    [ServerRpc(RequireOwnership = false)]
    public void QueueSoundboardServerRpc(int soundboard, Vector3 pos)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
        {
            ServerRpcParams serverRpcParams = default;
            FastBufferWriter writer = __beginSendServerRpc(766173534u, serverRpcParams, RpcDelivery.Reliable);
            // The soundboard index is bit-packed and the position written raw, and the handler
            // reads them in that order.
            BytePacker.WriteValueBitPacked(writer, soundboard);
            writer.WriteValueSafe(ref pos);
            __endSendServerRpc(ref writer, 766173534u, serverRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        QueueSoundboardClientRpc(soundboard, pos);
    }

    [ClientRpc]
    public void QueueSoundboardClientRpc(int soundboard, Vector3 pos)
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(2362245939u, clientRpcParams, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(writer, soundboard);
            writer.WriteValueSafe(ref pos);
            __endSendClientRpc(ref writer, 2362245939u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // Forwards the request to every enabled SoundboardOnMapComponent on this peer, so disabled
        // leftovers do not queue sounds.
        foreach (SoundboardOnMapComponent soundboardComponent in FindObjectsOfType<SoundboardOnMapComponent>())
        {
            if (!soundboardComponent.enabled) continue;
            soundboardComponent.QueueSoundboardOnClient(soundboard, pos);
        }
    }

    [ClientRpc]
    public void AddSoundboardClientRpc()
    {
        NetworkManager networkManager = base.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
        {
            ClientRpcParams clientRpcParams = default;
            FastBufferWriter writer = __beginSendClientRpc(521586055u, clientRpcParams, RpcDelivery.Reliable);
            __endSendClientRpc(ref writer, 521586055u, clientRpcParams, RpcDelivery.Reliable);
        }

        if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) return;
        __rpc_exec_stage = __RpcExecStage.None;
        // If an enabled SoundboardOnMapComponent already exists, nothing is created, so repeated
        // calls keep a single active one per peer.
        if (FindObjectsOfType<SoundboardOnMapComponent>().Any(mapComponent => mapComponent.enabled)) return;
        // A plain scene GameObject, not networked, so each client builds its own container when
        // the RPC arrives.
        var soundboardObj = new GameObject("Soundboard Component Container");
        soundboardObj.AddComponent<SoundboardOnMapComponent>();
    }

    /// <summary>
    /// Postfix on StartOfRound.Awake, so the Networker is spawned for each new StartOfRound
    /// instance.
    /// </summary>
    [HarmonyPatch(typeof(StartOfRound), "Awake")]
    [HarmonyPostfix]
    private static void SpawnNetHandler()
    {
        // Only the host or server spawns the object. Clients receive the replicated copy and set
        // Instance in OnNetworkSpawn.
        if (!NetworkManager.Singleton.IsHost && !NetworkManager.Singleton.IsServer) return;
        // Spawn requires the prefab registered in Init, so Init must have run on this peer first.
        Object.Instantiate(_networkPrefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkObject>().Spawn();
    }

    [HarmonyPatch(typeof(GameNetworkManager), "Start")]
    [HarmonyPostfix]
    private static void Init()
    {
        // Makes Init idempotent, so a second call neither adds a second Networker component nor
        // registers the prefab again.
        if (_networkPrefab != null) return;
        _networkPrefab = Assets.planBundle.LoadAsset<GameObject>("Assets/PlanNetwork.prefab");
        // The component is attached before registration, so every instance spawned from the
        // registered prefab carries Networker. Init runs on each peer, so all peers register the
        // same prefab.
        _networkPrefab.AddComponent<Networker>();
        NetworkManager.Singleton.AddNetworkPrefab(_networkPrefab);
    }
    
    /// <summary>
    /// Nothing extra to initialize. The class declares no network variables.
    /// </summary>
    protected override void __initializeVariables()
    {
        base.__initializeVariables();
    }

    /// <summary>
    /// Each id here must equal the id the matching method writes when sending. The name strings
    /// label the handlers.
    /// </summary>
    protected override void __initializeRpcs()
    {
        __registerRpc(1378493341u, __rpc_handler_1378493341, "NScareServerRpc");
        __registerRpc(2896976942u, __rpc_handler_2896976942, "NScareClientRpc");
        __registerRpc(1751953266u, __rpc_handler_1751953266, "SpectrumServerRpc");
        __registerRpc(4180565523u, __rpc_handler_4180565523, "SpectrumClientRpc");
        __registerRpc(581288842u, __rpc_handler_581288842, "RotateServerRpc");
        __registerRpc(2509764208u, __rpc_handler_2509764208, "RotateClientRpc");
        __registerRpc(3337105690u, __rpc_handler_3337105690, "PlayRotateClipServerRpc");
        __registerRpc(4253895879u, __rpc_handler_4253895879, "PlayRotateClipClientRpc");
        __registerRpc(1382913387u, __rpc_handler_1382913387, "PlayStomachacheClipServerRpc");
        __registerRpc(598479981u, __rpc_handler_598479981, "PlayStomachacheClipClientRpc");
        __registerRpc(1770519305u, __rpc_handler_1770519305, "SpawnKKItemServerRpc");
        __registerRpc(2390029724u, __rpc_handler_2390029724, "SpawnKKItemClientRpc");
        __registerRpc(1853947787u, __rpc_handler_1853947787, "UseShieldServerRpc");
        __registerRpc(100655894u, __rpc_handler_100655894, "UseShieldClientRpc");
        __registerRpc(1697811556u, __rpc_handler_1697811556, "PlayJsuisouClipServerRpc");
        __registerRpc(1923514367u, __rpc_handler_1923514367, "PlayJsuisouClipClientRpc");
        __registerRpc(4188667060u, __rpc_handler_4188667060, "PlayPlusTardClipClientRpc");
        __registerRpc(1698518334u, __rpc_handler_1698518334, "DiscoStartClientRpc");
        __registerRpc(33152235u, __rpc_handler_33152235, "PlayFauxServerRpc");
        __registerRpc(3924250863u, __rpc_handler_3924250863, "PlayFauxClientRpc");
        __registerRpc(2062733587u, __rpc_handler_2062733587, "PlayerDieClientRpc");
        __registerRpc(1602885741u, __rpc_handler_1602885741, "FinishItemSpawningClientRpc");
        __registerRpc(189992812u, __rpc_handler_189992812, "BarkClientRpc");
        __registerRpc(4192664856u, __rpc_handler_4192664856, "BarkFartServerRpc");
        __registerRpc(1116605988u, __rpc_handler_1116605988, "BarkFartClientRpc");
        __registerRpc(766173534u, __rpc_handler_766173534, "QueueSoundboardServerRpc");
        __registerRpc(2362245939u, __rpc_handler_2362245939, "QueueSoundboardClientRpc");
        __registerRpc(521586055u, __rpc_handler_521586055, "AddSoundboardClientRpc");
        base.__initializeRpcs();
    }

    /// <summary>
    /// The static handler is how a received message re-enters the instance. It reads arguments in
    /// the order they were written, sets the stage, calls the method, then resets the stage.
    /// </summary>
    private static void __rpc_handler_1378493341(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // Reads the same bit-packed int the sender wrote, so the read order has to match the write
        // order in NScareServerRpc.
        ByteUnpacker.ReadValueBitPacked(reader, out int playerToScare);
        // Stage Server makes the method skip its sending block and run its body. The reset
        // afterwards keeps later local calls on the sending path.
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).NScareServerRpc(playerToScare);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_2896976942(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerToScare);
        // Client-bound handlers use stage Execute, which the ClientRpc body checks for.
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).NScareClientRpc(playerToScare);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1751953266(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).SpectrumServerRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_4180565523(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        // playerId is read before clip, matching the write order in SpectrumClientRpc. Swapping
        // them would play one player's effect on another.
        ByteUnpacker.ReadValueBitPacked(reader, out int clip);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).SpectrumClientRpc(playerId, clip);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_581288842(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).RotateServerRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_2509764208(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).RotateClientRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_3337105690(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        // playerId then clipId, the order PlayRotateClipServerRpc writes them.
        ByteUnpacker.ReadValueBitPacked(reader, out int clipId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).PlayRotateClipServerRpc(playerId, clipId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_4253895879(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        ByteUnpacker.ReadValueBitPacked(reader, out int clipId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).PlayRotateClipClientRpc(playerId, clipId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1382913387(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).PlayStomachacheClipServerRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_598479981(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).PlayStomachacheClipClientRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1770519305(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).SpawnKKItemServerRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_2390029724(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // clipNbr comes first here, then playerId, mirroring SpawnKKItemClientRpc's parameter and
        // write order.
        ByteUnpacker.ReadValueBitPacked(reader, out int clipNbr);
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).SpawnKKItemClientRpc(clipNbr, playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1853947787(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).UseShieldServerRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_100655894(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).UseShieldClientRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1697811556(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // The deck id is read as a bit-packed ulong, matching the ulong written by
        // PlayJsuisouClipServerRpc.
        ByteUnpacker.ReadValueBitPacked(reader, out ulong cardId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).PlayJsuisouClipServerRpc(cardId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1923514367(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out ulong cardId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).PlayJsuisouClipClientRpc(cardId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }
    
    private static void __rpc_handler_4188667060(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // Same ulong deck id as the Jsuisou path, delivered only in the client-bound direction.
        ByteUnpacker.ReadValueBitPacked(reader, out ulong cardId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).PlayPlusTardClipClientRpc(cardId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1698518334(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).DiscoStartClientRpc(playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_33152235(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // The Vector3 is read with ReadValueSafe, matching the raw write on the sending side.
        reader.ReadValueSafe(out Vector3 pos);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).PlayFauxServerRpc(pos);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_3924250863(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        reader.ReadValueSafe(out Vector3 pos);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).PlayFauxClientRpc(pos);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_2062733587(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // Reads a ulong client id, not an array index, consistent with the comparison in
        // PlayerDieClientRpc.
        ByteUnpacker.ReadValueBitPacked(reader, out ulong playerID);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).PlayerDieClientRpc(playerID);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1602885741(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // The NetworkObjectReference is read first, then the bit-packed scrap value, then the raw
        // start position, in the order FinishItemSpawningClientRpc wrote them.
        reader.ReadValueSafe(out NetworkObjectReference netRef, default);
        ByteUnpacker.ReadValueBitPacked(reader, out int scrapValue);
        reader.ReadValueSafe(out Vector3 startPos);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).FinishItemSpawningClientRpc(netRef, scrapValue, startPos);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_189992812(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int playerClientId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).BarkClientRpc(playerClientId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_4192664856(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // The bool is read with ReadValueSafe before the bit-packed player id, as
        // BarkFartServerRpc wrote them.
        reader.ReadValueSafe(out bool bark, default);
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).BarkFartServerRpc(bark, playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_1116605988(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // Same bool-then-int layout as the server-bound bark message.
        reader.ReadValueSafe(out bool bark, default);
        ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).BarkFartClientRpc(bark, playerId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_766173534(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        ByteUnpacker.ReadValueBitPacked(reader, out int soundboard);
        reader.ReadValueSafe(out Vector3 pos);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((Networker)target).QueueSoundboardServerRpc(soundboard, pos);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_2362245939(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // Bit-packed soundboard index first, then the raw position.
        ByteUnpacker.ReadValueBitPacked(reader, out int soundboard);
        reader.ReadValueSafe(out Vector3 pos);
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).QueueSoundboardClientRpc(soundboard, pos);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }
    
    private static void __rpc_handler_521586055(NetworkBehaviour target, FastBufferReader reader,
        __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening) return;
        // This message carries no payload, so the handler only sets the stage and calls the
        // method.
        target.__rpc_exec_stage = __RpcExecStage.Execute;
        ((Networker)target).AddSoundboardClientRpc();
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    /// <summary>
    /// Returns the fixed type name string for this NetworkBehaviour.
    /// </summary>
    protected internal override string __getTypeName()
    {
        return "Networker";
    }
}
