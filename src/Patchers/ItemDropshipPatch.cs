/*
 * Adds a server-side delivery queue to the item dropship. DeliverItemServer queues items.
 * UpdatePatch lands the ship once it has sat idle for 40 seconds on a landed ship with no terminal
 * order, moving the queue into the in-delivery list. OpenDoorPatch spawns those items when the
 * doors open.
 */
using System.Collections.Generic;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Patchers
{
    [HarmonyPatch(typeof(ItemDropship))]
    public class ItemDropshipPatch
    {
        private static readonly List<Item> itemToDeliver = [];
        /// <summary>
        /// Items on the ship now in flight; items queued after a landing starts stay in
        /// itemToDeliver for the next trip.
        /// </summary>
        private static readonly List<Item> itemInDelivery = [];

        [HarmonyPatch("OpenShipDoorsOnServer")]
        [HarmonyPrefix]
        static void OpenDoorPatch(ItemDropship __instance)
        {
            for (int i = 0; i < itemInDelivery.Count; i++)
            {
                // Spawn points cycle through the first four slots, so the fifth item (index 4)
                // reuses slot 0.
                GameObject deliveredItem = UnityEngine.Object.Instantiate(itemInDelivery[i].spawnPrefab, __instance.itemSpawnPositions[i % 4].position, Quaternion.identity);
                deliveredItem.GetComponent<GrabbableObject>().fallTime = 0f;
                deliveredItem.GetComponent<NetworkObject>().Spawn(destroyWithScene: true);
            }

            itemInDelivery.Clear();
        }

        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        static void UpdatePatch(ItemDropship __instance, ref Terminal ___terminalScript, ref StartOfRound ___playersManager)
        {
            if (__instance.IsServer
                && !__instance.deliveringOrder
                && ___terminalScript.orderedItemsFromTerminal.Count <= 0
                && ___playersManager.shipHasLanded
                && itemToDeliver.Count > 0)
            {
                if (__instance.shipTimer > 40d)
                {
                    LandShipOnServer(__instance);
                }

                // The timer advances only while every condition above holds; after a landing it
                // restarts from 0, and deliveringOrder blocks this branch until the delivery ends.
                __instance.shipTimer += Time.deltaTime;
            }
        }

        static void LandShipOnServer(ItemDropship drop)
        {
            drop.shipTimer = 0f;
            itemInDelivery.Clear();
            itemInDelivery.AddRange(itemToDeliver);
            itemToDeliver.Clear();
            drop.playersFirstOrder = false;
            drop.deliveringOrder = true;
            drop.LandShipClientRpc();
        }

        public static void DeliverItemServer(Item item) => itemToDeliver.Add(item);
    }
}
