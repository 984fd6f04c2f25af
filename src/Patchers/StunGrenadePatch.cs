/*
 * Tracks stun grenade explosions and caches a grenade's explosion sound and effect. The
 * ExplodeStunGrenade prefix records recent damaging explosions in boomPositions, which the player
 * death patch reads. Start caches assets from any grenade, and TrySpawnToGetProperties spawns a
 * hidden grenade on the server so that one exists, then despawns it.
 */
using HarmonyLib;
using LCGarriDor.Components;
using LCGarriDor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Patchers
{
    [HarmonyPatch(typeof(StunGrenadeItem))]
    public class StunGrenadePatch
    {
        public static AudioClip StunGrenadeExplodeSFX { get; private set; }
        public static GameObject StunGrenadeExplosion { get; private set; }

        /// <summary>
        /// Key is the Time.time of the explosion and value its position; entries older than 5
        /// seconds are pruned when the next explosion is handled.
        /// </summary>
        public static readonly Dictionary<float, Vector3> boomPositions = new();

        [HarmonyPatch("ExplodeStunGrenade")]
        [HarmonyPrefix]
        static void ExplodeStunGrenadePatch(StunGrenadeItem __instance, ref bool ___explodeOnThrow)
        {
            // ToList copies the entries so removing from the dictionary does not disturb the loop.
            foreach (var data in boomPositions.ToList())
            {
                var delta = Time.time - data.Key;
                if (delta > 5) boomPositions.Remove(data.Key);
            }

            // Grenades that already exploded, or that may fail to explode and are not set to
            // explode on throw, are not recorded.
            if (__instance.hasExploded || (__instance.chanceToExplode < 100 && !___explodeOnThrow))
                return;

            if (__instance.spawnDamagingShockwave)
                boomPositions[Time.time] = __instance.transform.position;

        }

        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        static void StartPatch(StunGrenadeItem __instance)
        {
            StunGrenadeExplodeSFX = __instance.explodeSFX;
            StunGrenadeExplosion = __instance.stunGrenadeExplosion;
        }

        public static void TrySpawnToGetProperties()
        {

            if (!StartOfRound.Instance.IsHost && !StartOfRound.Instance.IsServer)
            {
                ModBase.Instance.logger.LogDebug("Trying to spawn stun grenade on client (prevented)");
                return;
            }
            if (RoundManager.Instance.insideAINodes.Length == 0)
                return;
            Vector3 spawnpos = RoundManager.Instance.insideAINodes[0].transform.position;
            // Placing it 500 units below the first indoor AI node keeps the grenade out of the
            // play area.
            spawnpos += new Vector3(0, -500, 0);
            Item[] buyableItems = UnityEngine.Object.FindObjectOfType<Terminal>()?.buyableItemsList;
            if (buyableItems == null) return;
            Item item = buyableItems.FirstOrDefault(buyableItem => buyableItem.itemName.Equals("Stun grenade"));
            if (item == null) return;
            GameObject gameObject = UnityEngine.Object.Instantiate(item.spawnPrefab, spawnpos, Quaternion.identity, RoundManager.Instance.spawnedScrapContainer);
            GrabbableObject component = gameObject.GetComponent<GrabbableObject>();
            gameObject.GetComponent<NetworkObject>().Spawn();

            RoundManager.Instance.StartCoroutine(WaitAndDespawnCoroutine(component));
        }

        static System.Collections.IEnumerator WaitAndDespawnCoroutine(GrabbableObject component)
        {
            float startTime = Time.realtimeSinceStartup;
            // Polls every 0.2 seconds for about 0.8 seconds of real time; if the object is still
            // not spawned after that, the coroutine stops without destroying it.
            while (!component.IsSpawned && Time.realtimeSinceStartup - startTime < 0.8f)
            {
                yield return new WaitForSeconds(0.2f);
            }
            yield return new WaitForEndOfFrame();
            if (!component.IsSpawned)
                yield break;
            // Once spawning is confirmed, the grenade is destroyed one second later.
            yield return new WaitForSeconds(1f);
            component.DestroyObjectInHand(null);
        }
    }
}
