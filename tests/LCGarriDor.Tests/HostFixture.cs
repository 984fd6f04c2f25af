using System;
using BepInEx.Bootstrap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LCGarriDor.Tests;

/// <summary>
/// Boots the host session once and loads the plug-ins from the test's own folder through the
/// Chainloader, then lets the game start: the plug-in loads once per process, as in the game.
/// </summary>
public sealed class HostFixture
{
    public HostFixture()
    {
        HostSession.Setup();
        Chainloader.LoadPlugins(AppContext.BaseDirectory);
        HostSession.LoadScene();
    }
}

[CollectionDefinition("Host")]
public class HostCollection : ICollectionFixture<HostFixture> { }

/// <summary>
/// A test in the one host session: each starts on a freshly landed moon (Offense by default), with
/// the dead revived, every player at full health on his starting spot looking ahead (+z), hands empty.
/// </summary>
[Collection("Host")]
public abstract class HostTest
{
    protected static GameNetcodeStuff.PlayerControllerB Local => HostSession.LocalPlayer;

    protected HostTest(int levelId = 8)
    {
        foreach (var player in HostSession.Players)
        {
            for (var i = 0; i < player.ItemSlots.Length; i++)
            {
                if (player.ItemSlots[i] != null) UnityEngine.Object.Destroy(player.ItemSlots[i].gameObject);
                player.ItemSlots[i] = null;
            }
            player.SetHeld(null);
        }
        HostSession.Leave();
        HostSession.Land(levelId);
        var players = HostSession.Players;
        for (var i = 0; i < players.Length; i++)
        {
            players[i].health = 100;
            players[i].TeleportPlayer(StartOfRound.Instance.elevatorTransform.TransformPoint(new UnityEngine.Vector3(i * 5f, 0f, 0f)), true);
        }
        UnityEngine.EngineLoop.Step();
    }

    /// <summary>Spawns one of the plug-in's items a little in front of the player and puts it in his hand.</summary>
    protected static T Held<T>(Item item, GameNetcodeStuff.PlayerControllerB player = null) where T : GrabbableObject
    {
        player ??= Local;
        var spawned = (T)HostSession.SpawnItem(item, player.transform.position + player.transform.forward);
        UnityEngine.EngineLoop.Step();
        HostSession.Grab(player, spawned);
        return spawned;
    }
}
