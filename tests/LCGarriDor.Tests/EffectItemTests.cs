/*
 * Drives the plug-in's held items (PC, router, Ravcam, Ati, booster, Chapeau, chopsticks) through
 * a host session whose frames advance only when EngineLoop is stepped. Each test spawns or grabs
 * an item for the local player, moves time with Step, RunFor or RunUntil, and then checks health,
 * cause of death, the explosions recorded in Landmine.Explosions, the clips an AudioSource played,
 * the camera and HUD textures, or the frame-rate settings. Private drawn times are read through
 * Harmony's Traverse so assertions can be placed against them. Dispose removes what a test left
 * behind and fails the test if any frame threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using LCGarriDor.Items;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace LCGarriDor.Tests;

/// <summary>
/// xUnit builds a new instance for each test, so the field initialisers below capture state as that
/// test starts.
/// </summary>
public class EffectItemTests : HostTest, IDisposable
{
    /// <summary>
    /// Enemies spawned by Sticks, destroyed in Dispose; the Where skips those the test already
    /// destroyed, since Unity's == reports them as null.
    /// </summary>
    private readonly List<EnemyAI> enemies = new();
    /// <summary>
    /// The engine exception count as the test started; Dispose requires it to be unchanged.
    /// </summary>
    private readonly int errors = EngineLoop.Exceptions.Count;

    // Its plug-in items, enemies and effects on players go with the test; its jobs ran clean.
    public void Dispose()
    {
        // The count is read before any teardown, so errors raised while destroying objects below
        // do not count against the test.
        int count = EngineLoop.Exceptions.Count;
        foreach (var enemy in enemies.Where(e => e != null)) Object.DestroyImmediate(enemy.gameObject);
        // Only grabbables whose type shares AtiBehaviour's namespace, the plug-in's items, are
        // destroyed; other items in the scene stay.
        foreach (var item in Object.FindObjectsOfType<GrabbableObject>().Where(g => g.GetType().Namespace == typeof(AtiBehaviour).Namespace))
            Object.DestroyImmediate(item.gameObject);
        foreach (var player in HostSession.Players)
        {
            // Components a held item may have added to the player, and the hat component on the
            // head, are removed. Every child of the head, such as a worn hat model, is destroyed
            // as well.
            Object.DestroyImmediate(player.GetComponent<LowQComponent>());
            Object.DestroyImmediate(player.GetComponent<LowFPSComponent>());
            var head = HatComponent.GetPlayerHeadTransform(player);
            Object.DestroyImmediate(head.GetComponent<HatComponent>());
            while (head.childCount > 0) Object.DestroyImmediate(head.GetChild(0).gameObject);
        }
        // Any exception recorded by a frame during the test's body makes the test fail here.
        Assert.Equal(errors, count);
    }

    /// <summary>
    /// Reads a non-public field by name through Harmony's Traverse, so timings the item draws at
    /// runtime can be checked.
    /// </summary>
    private static T Field<T>(object o, string name) => Traverse.Create(o).Field(name).GetValue<T>();

    /// <summary>
    /// Running total of explosions; tests take it before acting and compare it with the total
    /// afterwards.
    /// </summary>
    private static int Blasts => Landmine.Explosions.Count;

    /// <summary>
    /// The point d units along the local player's facing direction.
    /// </summary>
    private static Vector3 Ahead(float d) => Local.transform.position + Local.transform.forward * d;

    // A PC whose server draws come from a seeded generator, grabbed by the local player.
    private static PcEvderelBehaviour Pc(int seed = 7)
    {
        // The PC is spawned one unit ahead, and one frame runs before its generator is replaced.
        // The draws made on the grab that follows come from System.Random with the given seed, so
        // they are the same on every run.
        var pc = (PcEvderelBehaviour)HostSession.SpawnItem(Assets.PCEvderel, Ahead(1f));
        EngineLoop.Step();
        Traverse.Create(pc).Field("_random").SetValue(new System.Random(seed));
        HostSession.Grab(Local, pc);
        EngineLoop.Step();
        return pc;
    }

    [Fact]
    public void PcGrabbedStartsACycle_CalmThenHotFan_BurnsHolder()
    {
        var pc = Pc();
        // A cycle draws an overheat time between 45 and 120 s and an explosion 8 to 20 s after
        // that.
        float overheat = Field<float>(pc, "_overheatTime"), explode = Field<float>(pc, "_explodeTime");
        Assert.InRange(overheat, 45f, 120f);
        Assert.InRange(explode - overheat, 8f, 20f);
        AudioSource low = Field<AudioSource>(pc, "_lowFanAudio"), high = Field<AudioSource>(pc, "_highFanAudio");

        // Up to one second before overheating, only the low fan has played and the holder is
        // unhurt.
        EngineLoop.RunFor(overheat - 1f, 0.1f);
        Assert.True(low.isPlaying && low.clip == Assets.LowFan && high.played.Count == 0);
        Assert.Equal(100, Local.health);

        // Two seconds past overheat, the high fan has replaced the low one and the holder has lost
        // between 6 and 10 health.
        EngineLoop.RunFor(3f, 0.1f);
        Assert.True(high.isPlaying && high.clip == Assets.HighFan && !low.isPlaying);
        Assert.InRange(Local.health, 90, 94);

        // With 2 health left, the next burns within 0.6 s kill, and the cause must be Burning.
        Local.health = 2;
        EngineLoop.RunFor(0.6f, 0.1f);
        Assert.Equal(CauseOfDeath.Burning, Local.causeOfDeath);
    }

    [Fact]
    public void PcExplodesAtItsTimeAndStartsANewCycleWhileHeld()
    {
        var pc = Pc(3);
        // The explosion time is measured from the grab, so the start time is taken now.
        float start = Time.time, explode = Field<float>(pc, "_explodeTime");
        int blasts = Blasts;
        Vector3 at = default; // where the PC was up to the frame of the blast
        // The predicate stores the PC's position on each check until a new blast shows up. Because
        // || short-circuits, the frame that sees the blast does not overwrite at. The == default
        // part is only true at the origin, so its role is the assignment. The 150 s limit covers
        // the latest possible blast, 120 + 20 s.
        Assert.True(EngineLoop.RunUntil(() => Blasts > blasts || (at = pc.transform.position) == default, 150f, 0.1f));
        var blast = Landmine.Explosions.Last();
        // Within two 0.1 s steps of the drawn time.
        Assert.InRange(blast.time - start, explode - 0.2f, explode + 0.2f);
        Assert.True(Vector3.Distance(at, blast.position) < 0.01f);
        // The blast reaches 2 units and deals 20 non-lethal damage.
        Assert.Equal((2f, 20), (blast.damageRange, blast.nonLethalDamage));

        // One frame after the blast, the still-held PC is active again with _activatedAt close to
        // now, meaning a new cycle has begun.
        EngineLoop.Step();
        Assert.True(pc.isActive);
        Assert.Equal(Time.time, Field<float>(pc, "_activatedAt"), 0.15f);
    }

    [Fact]
    public void PcUseJumpsToOverheat_SecondUseExplodes()
    {
        var pc = Pc();
        // gap is the overheat-to-explosion delay. A use skips straight to overheat, so the blast
        // should follow gap seconds after the use.
        float gap = Field<float>(pc, "_explodeTime") - Field<float>(pc, "_overheatTime"), used = Time.time;
        int blasts = Blasts;
        HostSession.Use(Local);
        EngineLoop.RunFor(0.2f);
        Assert.True(Field<AudioSource>(pc, "_highFanAudio").isPlaying);
        Assert.True(EngineLoop.RunUntil(() => Blasts > blasts, gap + 1f, 0.1f));
        Assert.InRange(Time.time - used, gap - 0.2f, gap + 0.2f);

        // After the blast and one frame, a new cycle is running. The first use only jumps to
        // overheat, which the unchanged count confirms one step later. The second use blows up
        // immediately, with no step in between.
        EngineLoop.Step();
        HostSession.Use(Local);
        blasts = Blasts;
        EngineLoop.Step();
        Assert.Equal(blasts, Blasts);
        HostSession.Use(Local);
        Assert.Equal(blasts + 1, Blasts);
    }

    [Fact]
    public void PcLeftOnTheFloorCoolsDownAfterItsDrawnDelay_UnlessPickedUpBefore()
    {
        var pc = Pc();
        HostSession.Drop(Local);
        // A drop draws a cooling delay between 5 and 10 s.
        float dropped = Field<float>(pc, "_droppedTime");
        Assert.InRange(dropped, 5f, 10f);
        // Grabbing again half a second before that delay ends keeps the PC active.
        EngineLoop.RunFor(dropped - 0.5f);
        HostSession.Grab(Local, pc);
        EngineLoop.RunFor(1f);
        Assert.True(pc.isActive);

        HostSession.Drop(Local);
        // The field is read again because the second drop draws a new delay. Waiting 0.1 s past it
        // lets the PC cool down.
        EngineLoop.RunFor(Field<float>(pc, "_droppedTime") + 0.1f);
        Assert.False(pc.isActive);
    }

    // The local player walks 0.05 along x a frame: when and where he was put back; his spots in trail.
    private static List<(float time, Vector3 to)> Walk(float seconds, List<Vector3> trail = null)
    {
        // Each frame the player is placed 0.05 further along x, and then the frame runs. If his x
        // afterwards is more than 0.01 behind where he was placed, something moved him back. For
        // example, placed at 1.00 and found at 0.70, the pair (time, 0.70) is recorded.
        var backs = new List<(float, Vector3)>();
        for (float end = Time.time + seconds; Time.time < end;)
        {
            var next = Local.transform.position += new Vector3(0.05f, 0f, 0f);
            trail?.Add(next);
            EngineLoop.Step();
            if (Local.transform.position.x < next.x - 0.01f) backs.Add((Time.time, Local.transform.position));
        }
        return backs;
    }

    [Fact]
    public void RouterHeldOnAMoonPutsItsHolderBackWhereHeStood()
    {
        // Seeds Unity's Random so the router's intervals come out the same on each run.
        UnityEngine.Random.InitState(11);
        var router = Held<RouterBehaviour>(Assets.RouterItem);
        var trail = new List<Vector3>();
        var backs = Walk(20f, trail);
        // At least three teleports in 20 s, and every target is one of the spots the player walked
        // through.
        Assert.True(backs.Count >= 3);
        Assert.All(backs, b => Assert.Contains(trail, p => Vector3.Distance(p, b.to) < 0.001f));

        // Then another player holds it: his client's lag sends where he stood.
        HostSession.Drop(Local);
        var other = HostSession.Players[1];
        HostSession.Grab(other, router);
        var stood = other.transform.position - new Vector3(0.5f, 0f, 0f);
        // The server RPC is called directly with index 1 and a spot half a unit behind the other
        // player; he is moved there at once.
        router.TeleportPlayerServerRpc(1, stood, false, true);
        Assert.Equal(stood, other.transform.position);
    }

    // The drawn intervals fall from up to 4 s to at most 0.5 s after 70 s held.
    [Fact]
    public void RouterLagsComeOftenerTheLongerItIsHeld()
    {
        // Seeded so the intervals drawn over 80 s can be checked against fixed bounds.
        UnityEngine.Random.InitState(5);
        Held<RouterBehaviour>(Assets.RouterItem);
        float start = Time.time;
        var times = Walk(80f).Select(b => b.time - start).ToList();
        // Each entry pairs a teleport's time with the time since the one before it.
        var gaps = times.Zip(times.Skip(1), (a, b) => (at: b, gap: b - a)).ToList();
        Assert.Contains(gaps, g => g.at < 30f && g.gap > 1.5f);
        // The 0.02 above 0.5 s leaves room for teleports that only happen on frame boundaries.
        Assert.All(gaps.Where(g => g.at > 71f), g => Assert.True(g.gap <= 0.52f));
    }

    [Fact]
    public void RouterDoesNothingInOrbit()
    {
        // Leave sends the ship into orbit, where the router must move no one.
        HostSession.Leave();
        Held<RouterBehaviour>(Assets.RouterItem);
        Assert.Empty(Walk(6f));
    }

    [Fact]
    public void RavcamUsePlaysASpringAndShakesTheHoldersCamera_OnceASecond()
    {
        var cam = Held<RavcamBehaviour>(Assets.RavcamItem);
        HostSession.Use(Local);
        EngineLoop.RunFor(1.05f);
        // played is the live list of clips. Single() after the second use therefore shows that the
        // first use, made right after the grab, played nothing.
        var played = Field<AudioSource>(cam, "itemAudio").played;
        var camera = Local.gameplayCamera.transform;
        float pitch = camera.localEulerAngles.x;

        HostSession.Use(Local);
        Assert.Contains(played.Single(), Assets.SpringClips);
        var pitches = Enumerable.Range(0, 10).Select(_ => { EngineLoop.Step(); return camera.localEulerAngles.x; }).ToList();
        // Wraps the pitch difference into the range -180 to 180. For example, p = 2 and pitch =
        // 358 gives (2 - 358 + 540) % 360 - 180 = 4, a real turn of 4°. One of the ten frames has
        // to differ by more than 5°.
        Assert.Contains(pitches, p => Mathf.Abs((p - pitch + 540f) % 360f - 180f) > 5f);

        // Less than a second after the spring, another use plays nothing. After 0.2 s more, the
        // one-second cooldown has passed and a second clip plays.
        EngineLoop.RunFor(0.7f);
        HostSession.Use(Local);
        Assert.Single(played);
        EngineLoop.RunFor(0.2f);
        HostSession.Use(Local);
        Assert.Equal(2, played.Count);
    }

    /// <summary>
    /// The camera's render target paired with the texture the HUD shows, compared as a tuple.
    /// </summary>
    private static (Texture camera, Texture screen) View => (Local.gameplayCamera.targetTexture, HUDManager.Instance.playerScreenTexture.texture);

    [Fact]
    public void RavcamHeldLowersTheViewUntilDroppedOrDead_AndTheTerminalKeepsItLow()
    {
        Texture full = Local.gameplayCamera.targetTexture;
        Held<RavcamBehaviour>(Assets.RavcamItem);
        EngineLoop.Step();
        Texture low = Local.gameplayCamera.targetTexture;
        // Holding the item swaps both to one 215×130 texture.
        Assert.Equal((215, 130, low), (low.width, low.height, View.screen));

        // Both are put back to the full texture by hand; the next frame lowers them again.
        HUDManager.Instance.playerScreenTexture.texture = Local.gameplayCamera.targetTexture = (RenderTexture)full;
        EngineLoop.Step();
        Assert.Equal((low, low), View);

        HostSession.Drop(Local);
        EngineLoop.Step();
        Assert.Equal((full, full), View);

        Held<RavcamBehaviour>(Assets.RavcamItem);
        EngineLoop.Step();
        Assert.Equal((low, low), View);
        // Death restores the full view at once, with no frame between.
        HostSession.Kill(Local);
        Assert.Equal((full, full), View);
    }

    private static void AtFrameRate144(Action body)
    {
        // Frame rate and vSync are global settings. They are saved and then restored in finally,
        // so a failing assertion cannot leave 10 fps behind for later tests.
        var saved = (Application.targetFrameRate, QualitySettings.vSyncCount);
        try
        {
            (Application.targetFrameRate, QualitySettings.vSyncCount) = (144, 1);
            body();
        }
        finally
        {
            (Application.targetFrameRate, QualitySettings.vSyncCount) = saved;
        }
    }

    [Fact]
    public void AtiHeldDropsTheFrameRateTo10WithoutVSync_DroppingOrDyingRestoresBoth() => AtFrameRate144(() =>
    {
        Held<AtiBehaviour>(Assets.AtiItem);
        EngineLoop.Step();
        // Holding the Ati item sets 10 fps with vSync off.
        Assert.Equal((10, 0), (Application.targetFrameRate, QualitySettings.vSyncCount));
        HostSession.Drop(Local);
        // Dropping restores both right away; death below restores them after a frame.
        Assert.Equal((144, 1), (Application.targetFrameRate, QualitySettings.vSyncCount));

        Held<AtiBehaviour>(Assets.AtiItem);
        EngineLoop.Step();
        HostSession.Kill(Local);
        EngineLoop.Step();
        Assert.Equal((144, 1), (Application.targetFrameRate, QualitySettings.vSyncCount));
    });

    [Fact]
    public void RavcamAndAtiHeldByAnotherPlayerLeaveTheLocalViewAndFrameRateAlone() => AtFrameRate144(() =>
    {
        var view = View;
        Held<RavcamBehaviour>(Assets.RavcamItem, HostSession.Players[1]);
        Held<AtiBehaviour>(Assets.AtiItem, HostSession.Players[2]);
        EngineLoop.RunFor(0.1f);
        // Items held by players 1 and 2 change neither the local view nor the local frame rate.
        Assert.Equal((view, 144), (View, Application.targetFrameRate));
    });

    [Fact]
    public void BoosterUseThrustsItsHolderUpUntilItsFuelIsGone()
    {
        var booster = Held<BoosterBehaviour>(Assets.BoosterItem);
        var audio = booster.GetComponent<AudioSource>();
        float y = Local.transform.position.y;
        HostSession.Use(Local);
        Assert.True(booster.active && Local.jetpackControls);
        // The start clip is played first, followed by the clip the source is left holding.
        Assert.Equal(new[] { Assets.JetPackThrustStart, audio.clip }, audio.played);

        EngineLoop.RunFor(1f);
        float rise = Local.transform.position.y - y;
        Assert.True(rise > 0f && booster.fuel < 100f);
        // After 1 s of thrust the holder has risen, fuel is below 100, and power is between 10 and
        // 12.
        Assert.InRange(booster.power, 10f, 12f);
        EngineLoop.RunFor(1f);
        // The second second adds more height than the first did, so the rise is speeding up.
        Assert.True(Local.transform.position.y - y > 2f * rise);

        // When fuel runs out within 15 s the booster turns off, and its sound stops with it.
        Assert.True(EngineLoop.RunUntil(() => !booster.active, 15f));
        Assert.True(booster.fuel <= 0f && !audio.isPlaying);
        EngineLoop.Step();
        Assert.False(Local.jetpackControls);
    }

    [Fact]
    public void BoosterHittingTheGroundWhileActiveExplodesAndBreaks_UsedBrokenItSputters()
    {
        var booster = Held<BoosterBehaviour>(Assets.BoosterItem);
        int value = booster.scrapValue, blasts = Blasts;
        HostSession.Use(Local);
        EngineLoop.RunFor(2f);
        HostSession.Drop(Local);
        Assert.True(EngineLoop.RunUntil(() => booster.hasHitGround, 10f));
        Assert.True(booster.broken && !booster.active);
        // Integer division drops a fifth of the value to the floor, so 77 becomes 15. There is one
        // new blast, at the booster's own position.
        Assert.Equal((value / 5, blasts + 1), (booster.scrapValue, Blasts));
        Assert.Equal(booster.transform.position, Landmine.Explosions.Last().position);

        HostSession.Grab(Local, booster);
        HostSession.Use(Local);
        // Using a broken booster only plays the broken sound.
        Assert.Equal(Assets.JetpackBroken, booster.GetComponent<AudioSource>().played.Last());
    }

    [Fact]
    public void BoosterExplodesWhenItsHolderDiesInFlight()
    {
        var booster = Held<BoosterBehaviour>(Assets.BoosterItem);
        int blasts = Blasts;
        HostSession.Use(Local);
        EngineLoop.RunFor(1f);
        // Death during flight explodes and breaks the booster at once.
        HostSession.Kill(Local);
        Assert.True(booster.broken && !booster.active);
        Assert.Equal(blasts + 1, Blasts);
    }

    [Fact]
    public void BoosterThrustsOnlyOnALandedMoon_AndExplodesOnlyWhenActive()
    {
        int blasts = Blasts;
        var booster = Held<BoosterBehaviour>(Assets.BoosterItem);
        HostSession.Drop(Local);
        // It lands while inactive, so death while holding it causes no blast and does not break
        // it.
        Assert.True(EngineLoop.RunUntil(() => booster.hasHitGround, 10f));
        HostSession.Grab(Local, booster);
        HostSession.Kill(Local);
        EngineLoop.RunFor(1f);
        Assert.Equal(blasts, Blasts);
        Assert.False(booster.broken);

        HostSession.Leave();
        HostSession.Grab(Local, booster);
        HostSession.Use(Local);
        // In orbit a use neither starts it nor gives jetpack controls.
        Assert.False(booster.active || Local.jetpackControls);
    }

    /// <summary>
    /// Null when nothing is worn.
    /// </summary>
    private static HatComponent Hat(PlayerControllerB p) => HatComponent.GetPlayerHeadTransform(p).GetComponent<HatComponent>();

    private static Transform Worn(int value)
    {
        // Grabs a Chapeau with the given value and wears it. After 0.1 s the hat model is the
        // head's first child.
        Held<ChapeauBehaviour>(Assets.ChapeauItem).SetScrapValue(value);
        HostSession.Use(Local);
        EngineLoop.RunFor(0.1f);
        return HatComponent.GetPlayerHeadTransform(Local).GetChild(0);
    }

    [Fact]
    public void ChapeauUsePutsTheHatOnTheHead_AndTheItemIsGone()
    {
        var model = Worn(77);
        var music = model.GetComponent<AudioSource>();
        // The hat component is on, the model's mesh is hidden, the music plays, a tip is shown,
        // and no Chapeau item is left in the scene.
        Assert.True(Hat(Local).enabled && !model.GetComponent<MeshRenderer>().enabled);
        Assert.True(music.isPlaying && music.clip == Assets.LetsGoOnmyouji);
        Assert.Equal("Chapeau pointu", HUDManager.Instance.tipsShown.Last().header);
        Assert.Empty(Object.FindObjectsOfType<ChapeauBehaviour>());
    }

    [Fact]
    public void ChapeauFallsOffAsAnItemWorthTheSame_WhenTheShipLeaves_AndIsWornAgain()
    {
        var model = Worn(77);
        HostSession.Leave();
        EngineLoop.RunFor(0.5f);
        // When the ship leaves, exactly one Chapeau item reappears with the worn hat's value, and
        // the model has been destroyed.
        var fallen = Object.FindObjectsOfType<ChapeauBehaviour>().Single();
        Assert.Equal(77, fallen.scrapValue);
        Assert.Null(Hat(Local));
        Assert.True(model == null);

        HostSession.Land(8);
        HostSession.Grab(Local, fallen);
        HostSession.Use(Local);
        EngineLoop.RunFor(0.1f);
        // Worn again after landing, the dropped item is destroyed in its turn.
        Assert.True(Hat(Local).enabled);
        Assert.True(fallen == null);
    }

    [Fact]
    public void ChapeauFallsAtTheBodyWhenItsWearerDies()
    {
        Worn(40);
        Local.KillPlayer(Vector3.zero, true, CauseOfDeath.Unknown, 0, new Vector3(0f, 0f, 3f));
        EngineLoop.RunFor(0.5f);
        var dropped = Object.FindObjectsOfType<ChapeauBehaviour>().Single();
        Assert.Equal(40, dropped.scrapValue);
        // Killed with a velocity, the hat drops within half a unit of the dead body.
        Assert.True(Vector3.Distance(dropped.transform.position, Local.deadBody.transform.position) < 0.5f);
    }

    [Fact]
    public void ChapeauIsNotWornInOrbitNorOverAnotherHat()
    {
        HostSession.Leave();
        var chapeau = Held<ChapeauBehaviour>(Assets.ChapeauItem);
        HostSession.Use(Local);
        EngineLoop.RunFor(0.1f);
        // In orbit the use does nothing, so the item stays in the hand.
        Assert.Same(chapeau, Local.currentlyHeldObjectServer);
        Assert.Null(Hat(Local));

        HostSession.Land(8);
        HostSession.Use(Local);
        EngineLoop.RunFor(0.1f);
        var second = Held<ChapeauBehaviour>(Assets.ChapeauItem);
        HostSession.Use(Local);
        EngineLoop.RunFor(0.1f);
        Assert.Same(second, Local.currentlyHeldObjectServer);
        // After landing the first hat is worn. The second stays in hand, and the head keeps a
        // single model.
        Assert.Equal(1, HatComponent.GetPlayerHeadTransform(Local).childCount);
    }

    // Chopsticks in hand (held ones kept), past their first half second, with an enemy ahead.
    private ChopstickBehaviour Sticks<T>(out T enemy) where T : EnemyAI
    {
        // Keeps chopsticks that are already held, so a second call adds another enemy to the same
        // pair. Each enemy is recorded for Dispose.
        var sticks = Local.currentlyHeldObjectServer as ChopstickBehaviour ?? Held<ChopstickBehaviour>(Assets.ChopstickItem);
        EngineLoop.RunFor(0.55f);
        enemies.Add(enemy = HostSession.SpawnEnemy<T>(Ahead(1.5f)));
        return sticks;
    }

    private static PlayerControllerB PlayerAhead(float d = 1.2f)
    {
        // Player 1 is placed d units ahead of the local player.
        HostSession.Players[1].TeleportPlayer(Ahead(d));
        return HostSession.Players[1];
    }

    [Fact]
    public void ChopstickKillsAMouthDogBeforeAPlayer_DespawnsACaveDweller_EatClipAndNoise()
    {
        var sticks = Sticks(out MouthDogAI dog);
        var other = PlayerAhead();
        int noises = RoundManager.Instance.audibleNoises.Count;
        HostSession.Use(Local);
        // With a dog and a player both ahead, the strike goes to the dog and leaves the player at
        // full health. It plays one eat clip and makes one noise.
        Assert.True(dog.isEnemyDead);
        Assert.Equal(100, other.health);
        Assert.Equal(Assets.EatClip, sticks.GetComponent<AudioSource>().played.Single());
        Assert.Equal(noises + 1, RoundManager.Instance.audibleNoises.Count);

        Sticks(out CaveDwellerAI dweller);
        HostSession.Use(Local);
        EngineLoop.Step();
        // The dweller is despawned rather than killed. After a frame both it and the dead dog are
        // destroyed.
        Assert.True(dog == null && dweller == null);
    }

    // Seeds whose first Range(0, 100) is 65, 66, 70 and 71: up to 65 the sticks go, to 70 they explode.
    [Theory]
    [InlineData(45, true, false)]
    [InlineData(75, true, true)]
    [InlineData(13, true, true)]
    [InlineData(413, false, false)]
    public void ChopstickStrikeOnBeesKillsThem_Costs20Health_AndMayCostTheSticks(int seed, bool gone, bool exploded)
    {
        var sticks = Sticks(out RedLocustBees bees);
        int blasts = Blasts;
        // Seeded after spawning, so the strike's roll is the first draw made from the seed.
        UnityEngine.Random.InitState(seed);
        HostSession.Use(Local);
        Assert.True(bees.isEnemyDead);
        // An explosion takes the holder to 0 health with one more blast. Otherwise only the
        // 20-health cost applies: 100 becomes 80.
        Assert.Equal((exploded ? 0 : 80, exploded ? blasts + 1 : blasts), (Local.health, Blasts));
        Assert.Equal(Assets.EatClip, sticks.GetComponent<AudioSource>().played.Single());
        EngineLoop.Step();
        // A frame later, gone means the sticks are destroyed and the hand is empty.
        Assert.Equal((gone, gone), (sticks == null, Local.currentlyHeldObjectServer == null));
    }

    [Fact]
    public void ChopstickHurtsAPlayerAhead_AMissIsSilentAndRetriedSoon_AStrikeWaitsHalfASecond()
    {
        var sticks = Held<ChopstickBehaviour>(Assets.ChopstickItem);
        EngineLoop.RunFor(0.55f);
        var played = sticks.GetComponent<AudioSource>().played;
        int noises = RoundManager.Instance.audibleNoises.Count;
        // A player 6 units ahead is out of reach, so the use plays nothing and makes no noise.
        var other = PlayerAhead(6f);
        HostSession.Use(Local);
        Assert.Empty(played);
        Assert.Equal(noises, RoundManager.Instance.audibleNoises.Count);

        PlayerAhead();
        // Right after the miss, a use does nothing. 0.06 s later it strikes for 10.
        HostSession.Use(Local);
        Assert.Equal(100, other.health);
        EngineLoop.RunFor(0.06f);
        HostSession.Use(Local);
        Assert.Equal(90, other.health);
        Assert.Equal(Assets.EatClip, played.Single());
        other.health = 10;
        // 0.4 s after a strike the half-second wait has not run out, so the 10-health player
        // survives. 0.15 s later the strike kills by Mauling.
        EngineLoop.RunFor(0.4f);
        HostSession.Use(Local);
        Assert.False(other.isPlayerDead);
        EngineLoop.RunFor(0.15f);
        HostSession.Use(Local);
        Assert.Equal(CauseOfDeath.Mauling, other.causeOfDeath);

        EngineLoop.RunFor(0.55f);
        HostSession.Use(Local);
        Assert.Equal(2, played.Count);
    }
}
