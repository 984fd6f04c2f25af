using GameNetcodeStuff;
using JetBrains.Annotations;
using Unity.Netcode;
using UnityEngine;
using LCTarrotCard.Util;
using System.Linq;

namespace LCGarriDor.Utils;

public static class Miscs
{
    /// <summary>
    /// True only for an existing, living, player-controlled slot.
    /// </summary>
    public static bool CheckPlayer(PlayerControllerB player)
        => player != null && !player.isPlayerDead && player.isPlayerControlled;

    /// <summary>
    /// Parses as (player held and in elevator) or ship phase; during ship phase the ship is chosen
    /// even for a null player.
    /// </summary>
    public static Transform GetParentTransformForItem(PlayerControllerB player)
        => player != null && player.isInElevator || StartOfRound.Instance.inShipPhase ? StartOfRound.Instance.elevatorTransform : RoundManager.Instance.spawnedScrapContainer;

    /// <summary>
    /// A held item follows its holder; a loose item stays under the ship if already parented there,
    /// else goes to the scrap container.
    /// </summary>
    public static Transform GetParentTransformForItem(GrabbableObject reference)
    {
        return (reference.playerHeldBy != null) ? GetParentTransformForItem(reference.playerHeldBy)
            : reference.transform.parent == StartOfRound.Instance.elevatorTransform ? StartOfRound.Instance.elevatorTransform
            : RoundManager.Instance.spawnedScrapContainer;
    }

    /// <summary>
    /// May return a slot no one controls or a dead player; filter with CheckPlayer if needed.
    /// </summary>
    /// <summary>
    /// Spawns the item at the player with the given value, dropping from where the player stands.
    /// </summary>
    public static void SpawnItemAtPlayer(Item item, int scrapValue, PlayerControllerB player)
    {
        // Parented to the transform GetParentTransformForItem picks for this player, so the item
        // lands in the same space the player stands in.
        GameObject spawned = Object.Instantiate(item.spawnPrefab, player.transform.position, Quaternion.identity, GetParentTransformForItem(player));
        GrabbableObject grabbable = spawned.GetComponent<GrabbableObject>();
        grabbable.transform.rotation = Quaternion.Euler(grabbable.itemProperties.restingRotation);
        // Zero fall time makes FallToGround restart the drop from the spawn point.
        grabbable.fallTime = 0;
        grabbable.scrapValue = scrapValue;
        // Spawn must run before the client RPC, or clients receive a reference to a network
        // object they do not have yet.
        spawned.GetComponent<NetworkObject>().Spawn();
        grabbable.FallToGround(false, true, default(Vector3));
        // Clients do not get scrapValue from Spawn, so the value and position are sent again here.
        Networker.Instance.FinishItemSpawningClientRpc(spawned.GetComponent<NetworkObject>(), scrapValue, player.transform.position);
    }

    public static PlayerControllerB GetRandomPlayer()
        => StartOfRound.Instance.allPlayerScripts[Random.Range(0, StartOfRound.Instance.allPlayerScripts.Length)];

    /// <summary>
    /// Returns null when no AI node of the player's inside/outside set lies within maxRange.
    /// </summary>
    [CanBeNull]
    public static Transform GetRandomAINodeAroundPlayer(PlayerControllerB player, float maxRange)
    {
        GameObject[] allAINodes = player.isInsideFactory ? Helper.GetAllInsideAINodes() : Helper.GetAllOutsideAINodes();
        // Range is a straight-line distance, ignoring walls and paths.
        GameObject[] nodesAroundPlayer = allAINodes.Where(node => Vector3.Distance(node.transform.position, player.transform.position) <= maxRange).ToArray();
        if (nodesAroundPlayer.Length == 0) return null;
        int randomIndex = Random.Range(0, nodesAroundPlayer.Length);
        return nodesAroundPlayer[randomIndex].transform;
    }
}
