/*
 * Harmony postfix on the player's Update for testing. When test mode is on, the controlled local
 * player pressing the test key spawns one of each of two items at their feet. Each item is set up
 * before its network spawn.
 */
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using LCGarriDor.AssetLoader;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor;
[HarmonyPatch(typeof(PlayerControllerB))]
internal class Test
{
    [HarmonyPatch(nameof(PlayerControllerB.Update))]
    [HarmonyPostfix]
    private static void TestPatch(PlayerControllerB __instance)
    {
        // All four checks must pass, so other players' controllers never spawn items.
        if (!ModBase.TestKey.IsDown() || !__instance.IsOwner || !ModConstants.TestMode || !__instance.isPlayerControlled)
            return;

        InstantiateAndReturnGrabbableObject(Assets.BourseItem.spawnPrefab, __instance.transform.position);
        InstantiateAndReturnGrabbableObject(Assets.GarriDor.spawnPrefab, __instance.transform.position);
    }

    private static GrabbableObject InstantiateAndReturnGrabbableObject(GameObject prefab, Vector3 position)
    {
        // Parenting to the spawned scrap container puts the items with the round's other scrap.
        GameObject gameobject = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity,
            RoundManager.Instance.spawnedScrapContainer);
        GrabbableObject item = gameobject.GetComponent<GrabbableObject>();
        item.transform.rotation = Quaternion.Euler(item.itemProperties.restingRotation);
        item.fallTime = 0f;
        // Items are spawned with a scrap value of 1.
        item.scrapValue = 1;
        gameobject.GetComponent<NetworkObject>().Spawn();
        return item;
    }
}
