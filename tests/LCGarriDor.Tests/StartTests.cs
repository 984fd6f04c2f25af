/*
 * Exercises plugin start-up inside the shared host session. It covers load order and log lines,
 * bundles and prefab components, the Harmony patch and RPC handlers, and network prefab
 * registration. It also checks what a round start adds to the item list, each moon's scrap list,
 * the video reels and the disco ball. One test reloads the plugin from a temp folder holding only
 * its dll. It puts the registered plugin info back afterwards, so the other tests still see the
 * original load. The counts asserted here are fixed expectations of the loaded assets: 25 screen
 * clips, 43 soundboards, 11 tarot cards, and 23 of the 28 plugin items on each moon.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using LCGarriDor.AssetLoader;
using LCGarriDor.Items;
using LCGarriDor.UI;
using LCGarriDor.Utils;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Logger = BepInEx.Logging.Logger;

namespace LCGarriDor.Tests;

/// <summary>
/// Joins the Host collection, so these tests do not run in parallel with other tests that share
/// that session.
/// </summary>
[Collection("Host")]
public class StartTests
{
    /// <summary>
    /// Every item the plugin defines. Not all of them are scrap: each moon is expected to list 23
    /// of these 28.
    /// </summary>
    private static Item[] PluginItems =>
    [
        Assets.GarriDor, Assets.Sausage, Assets.PCEvderel, Assets.SausageTicket, Assets.MicroLorrabex,
        Assets.LeftHeadsetItem, Assets.RightHeadsetItem, Assets.HandItem, Assets.KakahuetItem, Assets.KeyboardItem,
        Assets.MowerItem, Assets.ScreenItem, Assets.RouterItem, Assets.OysterItem, Assets.RavcamItem,
        Assets.TelephoneItem, Assets.LieDetectorItem, Assets.VacuumItem, Assets.CheeseItem, Assets.KkItem,
        Assets.ChopstickItem, Assets.FluteItem, Assets.BolItem, Assets.BoosterItem, Assets.AtiItem,
        Assets.TarotAssassin, Assets.ChapeauItem, Assets.BourseItem
    ];

    /// <summary>
    /// Returns the position of the first logged entry whose text contains the string, or -1 if none
    /// does. Comparing two positions therefore checks the order the lines were logged in.
    /// </summary>
    private static int LogIndex(string text) => Logger.History.ToList().FindIndex(e => e.Data.ToString().Contains(text));

    [Fact]
    public void LoadStartsTheTarotPluginFirstAndSetsEverythingUp()
    {
        // The tarot dependency must be logged as loading before this plugin. The plugin's success
        // line must come after its own loading line.
        Assert.True(LogIndex("Loading [LCTarotCard 1.2.0]") >= 0);
        Assert.True(LogIndex("Loading [LCTarotCard 1.2.0]") < LogIndex("Loading [Plan d'assassin 2.9.1]"));
        Assert.True(LogIndex("LCGarriDor correctly loaded") > LogIndex("Loading [Plan d'assassin 2.9.1]"));

        Assert.NotNull(Assets.planBundle);
        Assert.NotNull(Assets.heavyBundle);
        Assert.NotNull(Assets.GarriDor.spawnPrefab.GetComponent<GarriDorBehaviour>());
        Assert.NotNull(Assets.TarotAssassin.spawnPrefab.GetComponent<TarotAssassinBehaviour>());
        Assert.NotNull(Assets.JumpscareCanvas.GetComponent<Jumpscare>());
        Assert.Equal(25, Assets.ScreenClips.Count(c => c != null));
        Assert.Equal(43, Assets.Soundboards.Count(c => c != null));
        Assert.Equal(11, Assets.TarotAssassinCards.Count);
        Assert.NotNull(Assets.BourseSpawnRarity);

        // The plugin's Harmony id must be among the owners of the patch on StartOfRound.Awake.
        var owners = Harmony.GetPatchInfo(AccessTools.Method(typeof(StartOfRound), nameof(StartOfRound.Awake))).Owners;
        Assert.Contains("LCGarriDor", owners);
        // Each listed id must have a handler in Netcode's RPC dispatch table.
        foreach (var id in new uint[] { 2589013798u, 1725270293u, 1144366676u, 3396988321u, 3326348728u, 1955070242u, 2228565840u, 1973350668u, 3169674148u })
            Assert.True(NetworkManager.__rpc_func_table.ContainsKey(id), $"RPC {id} has no handler");
    }

    [Fact]
    public void LoadWithoutTheHeavyBundleLogsTheErrorAndPatchesNothing()
    {
        // A fresh folder receives only the plugin dll, so loading from it runs the plugin without
        // its heavy bundle beside it.
        var folder = Path.Combine(Path.GetTempPath(), "lcgarridor-noheavy-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.Copy(typeof(ModBase).Assembly.Location, Path.Combine(folder, "LCGarriDor.dll"));
        // The current plugin info, the total patch count and the log length are saved before the
        // entry is removed. Removing it lets LoadPlugins take the copy as a new plugin.
        var loaded = Chainloader.PluginInfos["LCGarriDor"];
        var patched = Harmony.GetAllPatchedMethods().Sum(m => Harmony.GetPatchInfo(m).Prefixes.Count + Harmony.GetPatchInfo(m).Postfixes.Count);
        var before = Logger.History.Count;
        Chainloader.PluginInfos.Remove("LCGarriDor");
        try
        {
            Chainloader.LoadPlugins(folder);
        }
        finally
        {
            // This runs even if loading throws, so later tests find the original plugin info and
            // no leftover folder.
            Chainloader.PluginInfos["LCGarriDor"] = loaded;
            Directory.Delete(folder, true);
        }

        // Only lines logged after the reload are inspected.
        var lines = Logger.History.Skip(before).Select(e => e.Data.ToString()).ToList();
        Assert.Contains("Cannot load heavy assets bundle, bundle is null", lines);
        Assert.DoesNotContain("LCGarriDor correctly loaded", lines);
        // The failure must be logged as the bundle error, not as an exception escaping Awake.
        Assert.DoesNotContain(lines, l => l.StartsWith("Error in Awake"));
        // Every RPC handler must still be declared in the already loaded assembly, which shows the
        // reload registered none of its own.
        Assert.All(NetworkManager.__rpc_func_table.Values, h => Assert.Same(typeof(ModBase).Assembly, h.Method.DeclaringType!.Assembly));
        // The summed prefix and postfix count is unchanged, so the failed load patched nothing.
        Assert.Equal(patched, Harmony.GetAllPatchedMethods().Sum(m => Harmony.GetPatchInfo(m).Prefixes.Count + Harmony.GetPatchInfo(m).Postfixes.Count));
    }

    [Fact]
    public void RegistrationAddsTheItemPrefabsAndTheNetworker()
    {
        // Each item's prefab and one object carrying both Networker and NetworkObject must be
        // registered with the network manager.
        var prefabs = HostSession.Network.NetworkPrefabs.Select(p => p.Prefab).ToList();
        foreach (var item in PluginItems) Assert.Contains(item.spawnPrefab, prefabs);
        Assert.Contains(prefabs, p => p.GetComponent<Networker>() != null && p.GetComponent<NetworkObject>() != null);
    }

    [Fact]
    public void RoundAddsItemsRaritiesReelsDiscoBallAndNetworker()
    {
        // After this Awake, each plugin item must appear exactly once in the game's item list.
        StartOfRound.Instance.Awake();
        var all = StartOfRound.Instance.allItemsList.itemsList;
        foreach (var item in PluginItems) Assert.Single(all, item);

        foreach (var level in StartOfRound.Instance.levels)
        {
            // Each moon must get 23 distinct plugin items; the other five plugin items never
            // appear in its scrap list.
            var ours = level.spawnableScrap.Where(s => PluginItems.Contains(s.spawnableItem)).ToList();
            Assert.Equal(23, ours.Count);
            Assert.Equal(23, ours.Select(s => s.spawnableItem).Distinct().Count());
        }
        // These rarities are spot checks of the values the plugin sets for Offense, Titan and
        // Gordion.
        var offense = StartOfRound.Instance.levels[(int)Planet.OFFENSE].spawnableScrap;
        Assert.Equal(25, offense.Single(s => s.spawnableItem == Assets.LieDetectorItem).rarity);
        Assert.Equal(40, offense.Single(s => s.spawnableItem == Assets.GarriDor).rarity);
        Assert.Equal(70, StartOfRound.Instance.levels[(int)Planet.TITAN].spawnableScrap.Single(s => s.spawnableItem == Assets.ChopstickItem).rarity);
        Assert.Equal(10, StartOfRound.Instance.levels[(int)Planet.GORDION].spawnableScrap.Single(s => s.spawnableItem == Assets.LieDetectorItem).rarity);

        // Moons at indices 2, 3, 5, 7 and 9 get these reels.
        Assert.Same(Assets.Valo1, StartOfRound.Instance.levels[2].videoReel);
        Assert.Same(Assets.GordionClip, StartOfRound.Instance.levels[3].videoReel);
        Assert.Same(Assets.OtherClip, StartOfRound.Instance.levels[5].videoReel);
        Assert.Same(Assets.Valo2, StartOfRound.Instance.levels[7].videoReel);
        Assert.Same(Assets.Planet, StartOfRound.Instance.levels[9].videoReel);

        // The disco ball template must sit parked at y = -1000 with everything switched off. That
        // covers ship parenting, cozy lights, animator, second child, and its stand's renderer and
        // both lights.
        var ball = Assets.DiscoBall;
        Assert.Equal(-1000f, ball.transform.position.y);
        Assert.False(ball.GetComponent<AutoParentToShip>().enabled);
        Assert.False(ball.GetComponentInChildren<CozyLights>().enabled);
        Assert.False(ball.GetComponentInChildren<Animator>().enabled);
        Assert.False(ball.transform.GetChild(1).gameObject.activeSelf);
        var stand = ball.transform.GetChild(0).GetChild(0);
        Assert.False(stand.GetComponent<MeshRenderer>().enabled);
        Assert.False(stand.GetChild(0).GetComponent<Light>().enabled);
        Assert.False(stand.GetChild(1).GetComponent<Light>().enabled);

        // The networker must exist and be spawned once the round has started.
        Assert.NotNull(Networker.Instance);
        Assert.True(Networker.Instance.IsSpawned);
        Assert.NotNull(Assets.JumpscareObj.GetComponent<Jumpscare>());
    }
}
