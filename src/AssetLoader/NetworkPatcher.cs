/*
 * Registers the spawn prefab of each of 28 custom items with Netcode's NetworkManager, as a
 * Harmony postfix on GameNetworkManager.Start. Netcode can only spawn a networked object whose
 * prefab every peer has registered, so these items could not be spawned without this step. The
 * same 28 items are added to the game's item list in StartOfRoundPatch, so a new item needs an
 * entry in both places.
 */
using HarmonyLib;
using Unity.Netcode;
using LCGarriDor.Items;

namespace LCGarriDor.AssetLoader;

/// <summary>
/// Patching the class type here lets each method below name only the target method.
/// </summary>
[HarmonyPatch(typeof(GameNetworkManager))]
internal class NetworkPatcher
{
    /// <summary>
    /// This runs after the game's own Start, by which point GameNetworkManager.Instance can be
    /// read.
    /// </summary>
    [HarmonyPatch(nameof(GameNetworkManager.Start))]
    [HarmonyPostfix]
    private static void RegisterItems()
    {
        // NetworkManager is fetched from the same GameObject as GameNetworkManager. Its prefab
        // list is what the AddNetworkPrefab calls below extend.
        NetworkManager networkManager = GameNetworkManager.Instance.GetComponent<NetworkManager>();
        networkManager.AddNetworkPrefab(Assets.GarriDor.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.Sausage.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.PCEvderel.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.SausageTicket.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.MicroLorrabex.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.LeftHeadsetItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.RightHeadsetItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.HandItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.KakahuetItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.KeyboardItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.MowerItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.ScreenItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.RouterItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.OysterItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.RavcamItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.TelephoneItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.LieDetectorItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.VacuumItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.CheeseItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.KkItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.ChopstickItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.FluteItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.BolItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.BoosterItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.AtiItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.TarotAssassin.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.ChapeauItem.spawnPrefab);
        networkManager.AddNetworkPrefab(Assets.BourseItem.spawnPrefab);
    }
}
