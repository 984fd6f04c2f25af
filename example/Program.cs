// The start: plays the host's part. It sets the session up as host, loads the plug-ins from this
// program's folder through the Chainloader, lets the game start (GameNetworkManager.Start,
// StartOfRound.Awake and Start), lands the ship on a moon and prints what the plug-in did.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

const int levelId = 8; // Offense

HostSession.Setup();
Chainloader.LoadPlugins(AppContext.BaseDirectory);
HostSession.LoadScene();
HostSession.Land(levelId);

var level = StartOfRound.Instance.levels[levelId];
var network = GameNetworkManager.Instance.GetComponent<Unity.Netcode.NetworkManager>();
Console.WriteLine($"Network prefabs registered: {network.NetworkPrefabs.Count}");
Console.WriteLine($"Items in allItemsList: {StartOfRound.Instance.allItemsList.itemsList.Count}");
Console.WriteLine($"The plug-in's scrap on {level.PlanetName} (level {levelId}):");
foreach (var scrap in level.spawnableScrap.Where(s => !HostSession.VanillaScrap.Contains(s.spawnableItem)))
    Console.WriteLine($"  {scrap.spawnableItem.itemName,-24} rarity {scrap.rarity}");
