/*
 * Changes level content per round. After each floor is generated, it adds the mod's scream clips
 * to the indoor ambience. On a small share of rounds, it replaces the scrap table with a single
 * item for the duration of SpawnScrapInLevel.
 */
using HarmonyLib;
using LCGarriDor.AssetLoader;
using System.Collections.Generic;

namespace LCGarriDor.Patchers
{
    [HarmonyPatch(typeof(RoundManager))]
    public class RoundManagerPatch
    {
        /// <summary>
        /// Non-null only between the two SpawnScrapInLevel patches of a round whose scrap table was
        /// swapped; the postfix uses null to tell that nothing needs restoring.
        /// </summary>
        static List<SpawnableItemWithRarity> originalScrap;

        [HarmonyPatch("GenerateNewFloor")]
        [HarmonyPostfix]
        public static void GenerateNewFloorPatch()
        {
            List<UnityEngine.AudioClip> list = new();
            // Screams are added after every floor is generated; those the ambience already holds
            // are skipped, so each scream is in the list once.
            list.AddRange(SoundManager.Instance.currentLevelAmbience.insideAmbience);
            list.AddRange(Assets.ScreamClips.FindAll(clip => !list.Contains(clip)));

            SoundManager.Instance.currentLevelAmbience.insideAmbience = list.ToArray();
        }

        [HarmonyPatch("SpawnScrapInLevel")]
        [HarmonyPrefix]
        public static void SpawnScrapInLevelPrePatch(RoundManager __instance)
        {
            // Next(0, 100) yields 0 to 99, so only values 0 to 5 continue, about 6 rounds in 100.
            if (__instance.AnomalyRandom.Next(0, 100) > 5) return;
            originalScrap = __instance.currentLevel.spawnableScrap;
            __instance.currentLevel.spawnableScrap = new List<SpawnableItemWithRarity>
            {
                 Assets.PlanRarity.GetSpawnableItemForPlanet(Utils.Planet.MARCH)
            };
        }

        [HarmonyPatch("SpawnScrapInLevel")]
        [HarmonyPostfix]
        public static void SpawnScrapInLevelPostPatch(RoundManager __instance)
        {
            if (originalScrap == null) return;
            __instance.currentLevel.spawnableScrap = originalScrap;
            originalScrap = null;
        }
    }
}
