/*
 * Adds the mod's content to each round, using Harmony postfixes on StartOfRound. Awake makes a
 * hidden, stripped copy of the Disco Ball unlockable. It then sets video reels for some levels and
 * applies each spawn-rarity setting to every level. Finally it adds the custom items to
 * allItemsList without duplicates. Start makes a new copy of the jumpscare canvas and stores it in
 * Assets.JumpscareObj.
 */
using HarmonyLib;
using UnityEngine;
using System;
using System.Linq;

namespace LCGarriDor.AssetLoader;

[HarmonyPatch(typeof(StartOfRound))]
internal class StartOfRoundPatch
{
    /// <summary>
    /// A new instance is made on each StartOfRound.Start, and Assets.JumpscareObj is overwritten
    /// with it.
    /// </summary>
    [HarmonyPatch(nameof(StartOfRound.Start))]
    [HarmonyPostfix]
    private static void InstantiateJump()
    {
        Assets.JumpscareObj = UnityEngine.Object.Instantiate(Assets.JumpscareCanvas);
    }

    /// <summary>
    /// Awake runs before Start, so the Disco Ball copy, level changes and item list are ready
    /// before the jumpscare is created.
    /// </summary>
    [HarmonyPatch(nameof(StartOfRound.Awake))]
    [HarmonyPostfix]
    private static void AddScrapItem(StartOfRound __instance)
    {
        // Only the first unlockable named exactly "Disco Ball" is used, because of the break at
        // the end. If none matches, Assets.DiscoBall keeps whatever value it had before.
        foreach (UnlockableItem discoBallUnlockable in __instance.unlockablesList.unlockables.Where( (unlockable) => unlockable.unlockableName == "Disco Ball"))
        {
            // Passing a null parent with worldPositionStays true makes a free-standing copy. It is
            // not attached to anything in the scene.
            Assets.DiscoBall = UnityEngine.Object.Instantiate(discoBallUnlockable.prefabObject, null, true);
            // The copy is placed 1000 units below the origin, out of sight.
            Assets.DiscoBall.transform.position = new Vector3(0, -1000, 0);
            // Disabling these components stops the copy from running their behaviour, its cozy
            // lights and its animation.
            Assets.DiscoBall.GetComponent<AutoParentToShip>().enabled = false;
            Assets.DiscoBall.GetComponentInChildren<CozyLights>().enabled = false;
            Assets.DiscoBall.GetComponentInChildren<Animator>().enabled = false;

            // The child indices depend on the prefab's hierarchy. Child 1 holds the balls, and
            // child 0 holds the lamp stand with two lights. If the hierarchy changes, these lines
            // would pick the wrong objects or fail.
            Transform balls = Assets.DiscoBall.transform.GetChild(1);
            balls.gameObject.SetActive(false);

            Transform spotLamps = Assets.DiscoBall.transform.GetChild(0);
            Transform lampStand = spotLamps.GetChild(0);
            lampStand.gameObject.GetComponent<MeshRenderer>().enabled = false;

            Transform lamp1 = lampStand.GetChild(0);
            Transform lamp2 = lampStand.GetChild(1);

            lamp1.gameObject.GetComponent<Light>().enabled = false;
            lamp2.gameObject.GetComponent<Light>().enabled = false;
            // The break stops the loop after the first match.
            break;
        }

        // Every level gets a check for a video reel and all the rarity calls below.
        foreach (SelectableLevel selectableLevel in __instance.levels)
        {
            // Only level IDs 2, 3, 5, 7 and 9 get a new videoReel. Levels with any other ID keep
            // their own.
            switch (selectableLevel.levelID)
            {
                case 2:
                    selectableLevel.videoReel = Assets.Valo1;
                    break;
                case 3:
                    selectableLevel.videoReel = Assets.GordionClip;
                    break;
                case 5:
                    selectableLevel.videoReel = Assets.OtherClip;
                    break;
                case 7:
                    selectableLevel.videoReel = Assets.Valo2;
                    break;
                case 9:
                    selectableLevel.videoReel = Assets.Planet;
                    break;
            }
            
            // These rarity calls run once per level, in this order, whatever that level's ID is.
            Assets.PlanRarity.ApplySpawnRarity(selectableLevel);
            Assets.SausageTicketRarity.ApplySpawnRarity(selectableLevel);
            Assets.PCRarity.ApplySpawnRarity(selectableLevel);
            Assets.CasqueRarity.ApplySpawnRarity(selectableLevel);
            Assets.HandRarity.ApplySpawnRarity(selectableLevel);
            Assets.KeyboardRarity.ApplySpawnRarity(selectableLevel);
            Assets.KakahuetRarity.ApplySpawnRarity(selectableLevel);
            Assets.MowerRarity.ApplySpawnRarity(selectableLevel);
            Assets.ScreenRarity.ApplySpawnRarity(selectableLevel);
            Assets.RouterRarity.ApplySpawnRarity(selectableLevel);
            Assets.RavcamRarity.ApplySpawnRarity(selectableLevel);
            Assets.TelephoneRarity.ApplySpawnRarity(selectableLevel);
            Assets.LieDetectorRarity.ApplySpawnRarity(selectableLevel);
            Assets.VacuumRarity.ApplySpawnRarity(selectableLevel);
            Assets.CheeseRarity.ApplySpawnRarity(selectableLevel);
            Assets.FluteRarity.ApplySpawnRarity(selectableLevel);
            Assets.ChopstickRarity.ApplySpawnRarity(selectableLevel);
            Assets.BolRarity.ApplySpawnRarity(selectableLevel);
            Assets.BoosterRarity.ApplySpawnRarity(selectableLevel);
            Assets.AtiRarity.ApplySpawnRarity(selectableLevel);
            Assets.TarotAssassinRarity.ApplySpawnRarity(selectableLevel);
            Assets.ChapeauSpawnRarity.ApplySpawnRarity(selectableLevel);
            Assets.BourseSpawnRarity.ApplySpawnRarity(selectableLevel);
        }

        // The items are registered after the level loop. The order of these calls sets the order
        // in which new entries are added to itemsList.
        RegisterItem(Assets.GarriDor, __instance);
        RegisterItem(Assets.Sausage, __instance);
        RegisterItem(Assets.PCEvderel, __instance);
        RegisterItem(Assets.SausageTicket, __instance);
        RegisterItem(Assets.MicroLorrabex, __instance);
        RegisterItem(Assets.LeftHeadsetItem, __instance);
        RegisterItem(Assets.RightHeadsetItem, __instance);
        RegisterItem(Assets.HandItem, __instance);
        RegisterItem(Assets.KeyboardItem, __instance);
        RegisterItem(Assets.KakahuetItem, __instance);
        RegisterItem(Assets.MowerItem, __instance);
        RegisterItem(Assets.ScreenItem, __instance);
        RegisterItem(Assets.RouterItem, __instance);
        RegisterItem(Assets.OysterItem, __instance);
        RegisterItem(Assets.RavcamItem, __instance);
        RegisterItem(Assets.TelephoneItem, __instance);
        RegisterItem(Assets.LieDetectorItem, __instance);
        RegisterItem(Assets.VacuumItem, __instance);
        RegisterItem(Assets.CheeseItem, __instance);
        RegisterItem(Assets.KkItem, __instance);
        RegisterItem(Assets.ChopstickItem, __instance);
        RegisterItem(Assets.FluteItem, __instance);
        RegisterItem(Assets.BolItem, __instance);
        RegisterItem(Assets.BoosterItem, __instance);
        RegisterItem(Assets.AtiItem, __instance);
        RegisterItem(Assets.TarotAssassin, __instance);
        RegisterItem(Assets.ChapeauItem, __instance);
        RegisterItem(Assets.BourseItem, __instance);
    }

    /// <summary>
    /// The Contains check means that if this Awake sees an item list that already holds an item,
    /// that item is not added a second time.
    /// </summary>
    private static void RegisterItem(Item item, StartOfRound manager)
    {
        if (manager.allItemsList.itemsList.Contains(item)) return;
        manager.allItemsList.itemsList.Add(item);
    }
}
