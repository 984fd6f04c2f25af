/*
 * Covers the food items and the patches behind them: sausage and bol speed and shields, a ticket
 * whose sausage the dropship delivers, cheese causing a stomachache that ends in a Kk, thrown Kk
 * and Kakahuet, the healing oyster, and the bourse bursting into Kks. The dropship patch's private
 * delivery queue is reached through reflection, so tests can read and clear it. Each instance
 * records the dropship flag, stamina and exception count as it is built. Dispose clears the patch
 * dictionaries, speed, stomachaches, queue and delivered items, then checks that no frame threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using LCGarriDor.Items;
using LCGarriDor.Patchers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace LCGarriDor.Tests;

public class FoodTests : HostTest, IDisposable
{
    /// <summary>
    /// This is the patch's own static list, not a copy, so tests see and clear the live queue. If
    /// the field is missing, GetValue on null throws and the class cannot load.
    /// </summary>
    private static readonly List<Item> DropshipQueue = (List<Item>)typeof(ItemDropshipPatch)
        .GetField("itemToDeliver", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

    private readonly ItemDropship dropship = Object.FindObjectOfType<ItemDropship>();
    private readonly bool firstOrder;
    /// <summary>
    /// Sprint meter and drunkenness inertia, restored because the cheese test changes them.
    /// </summary>
    private readonly (float, float) stamina = (Local.sprintMeter, Local.drunknessInertia);
    private readonly int exceptions = EngineLoop.Exceptions.Count;

    public FoodTests() => firstOrder = dropship.playersFirstOrder;

    public void Dispose()
    {
        foreach (var p in HostSession.Players)
        {
            // Shield charges and sausage boosts are kept per client id in static dictionaries, so
            // they would carry over into later tests. 4.6 is the walking speed these items raise
            // to 6.3.
            PlayerControllerBPatch.SausageDict.Remove(p.playerClientId);
            PlayerControllerBPatch.ShieldDict.Remove(p.playerClientId);
            p.movementSpeed = 4.6f;
            foreach (var s in p.GetComponents<StomachacheComponent>()) Object.Destroy(s);
        }
        (Local.sprintMeter, Local.drunknessInertia) = stamina;
        DropshipQueue.Clear();
        // The queue is emptied before the dropship leaves, so it carries nothing more. Items
        // within 5 units of it, the delivered ones, are then destroyed.
        dropship.ShipLeave();
        dropship.playersFirstOrder = firstOrder;
        foreach (var item in Object.FindObjectsOfType<GrabbableObject>())
            if (Vector3.Distance(item.transform.position, dropship.transform.position) < 5f) Object.Destroy(item.gameObject);
        Assert.Equal(exceptions, EngineLoop.Exceptions.Count);
    }

    // In the hand and at the hand (the frame's LateUpdate has placed it).
    private static T Hold<T>(Item item) where T : GrabbableObject
    {
        var held = Held<T>(item);
        EngineLoop.Step();
        return held;
    }

    /// <summary>
    /// A snapshot of the clips the component's AudioSource has played.
    /// </summary>
    private static AudioClip[] Played(Component c) => c.GetComponent<AudioSource>().played.ToArray();

    private static List<KkBehaviour> Kks() => Object.FindObjectsOfType<KkBehaviour>().ToList();

    private static Vector3 PointAhead()
    {
        var cam = Local.gameplayCamera.transform;
        var point = cam.position + cam.forward * 10f;
        // Ten units along the camera's view, put at ground height 0.05: where Kk and Kakahuet
        // should land.
        return new Vector3(point.x, 0.05f, point.z);
    }

    [Fact]
    public void SausageIsWorth40PercentAndEatingItSpeedsTheHolderFor40Seconds()
    {
        Random.InitState(3);
        var sausage = Held<SausageBehaviour>(Assets.Sausage);
        Assert.InRange(sausage.scrapValue, 16, 39);

        HostSession.Use(Local);
        Assert.Contains(Assets.EatClip, Played(sausage));
        Assert.Null(Local.currentlyHeldObjectServer);
        EngineLoop.Step();
        // Eating removes the item from the hand and raises speed from the next frame. It lasts 40
        // s: still 6.3 at 39.5 s, back to 4.6 at 40.1 s.
        Assert.Equal(6.3f, Local.movementSpeed);
        EngineLoop.RunFor(39.5f);
        Assert.Equal(6.3f, Local.movementSpeed);
        EngineLoop.RunFor(0.6f);
        Assert.Equal(4.6f, Local.movementSpeed);
    }

    [Fact]
    public void BolSpeedsUpAndEachShieldChargeCancelsOneDeath()
    {
        var bol = Held<BolBehaviour>(Assets.BolItem);
        HostSession.Use(Local);
        Assert.Contains(Assets.EatClip, Played(bol));
        Assert.Null(Local.currentlyHeldObjectServer);
        Assert.Equal("Shield", HUDManager.Instance.tipsShown.Last().header);
        // Each bol adds one shield charge and shows a Shield tip.
        Assert.Equal(1, PlayerControllerBPatch.ShieldDict[Local.playerClientId]);
        EngineLoop.Step();
        Assert.Equal(6.3f, Local.movementSpeed);
        Held<BolBehaviour>(Assets.BolItem);
        HostSession.Use(Local);
        Assert.Equal(2, PlayerControllerBPatch.ShieldDict[Local.playerClientId]);

        // With 5 health, a killing blow uses up one charge and leaves the player at 20. The tip
        // counts the charges left.
        Local.health = 5;
        HostSession.Kill(Local, CauseOfDeath.Mauling);
        Assert.False(Local.isPlayerDead);
        Assert.Equal(20, Local.health);
        Assert.EndsWith("il vous en reste 1", HUDManager.Instance.tipsShown.Last().body);
        HostSession.Kill(Local, CauseOfDeath.Blast);
        Assert.False(Local.isPlayerDead);
        Assert.EndsWith("il vous en reste 0", HUDManager.Instance.tipsShown.Last().body);

        // With no charges left, 30 damage to 20 health kills.
        HostSession.Damage(Local, 30);
        Assert.True(Local.isPlayerDead);
    }

    [Fact]
    public void ShieldCancelsDamageButNotAFall()
    {
        PlayerControllerBPatch.ShieldDict[Local.playerClientId] = 2;
        Local.health = 10;
        // 50 damage on 10 health would kill, so one charge is spent and health is set to 20.
        HostSession.Damage(Local, 50);
        Assert.Equal(20, Local.health);
        Assert.False(Local.isPlayerDead);
        Assert.EndsWith("il vous en reste 1", HUDManager.Instance.tipsShown.Last().body);

        // A fall still kills and does not use the remaining charge.
        HostSession.Kill(Local, CauseOfDeath.Gravity);
        Assert.True(Local.isPlayerDead);
        Assert.Equal(1, PlayerControllerBPatch.ShieldDict[Local.playerClientId]);
    }

    [Fact]
    public void TicketOrdersASausageThatTheDropshipBringsAfter40Seconds()
    {
        var ticket = Held<SausageTicketBehaviour>(Assets.SausageTicket);
        HostSession.Use(Local);
        Assert.Contains(Assets.Comsau, Played(ticket));
        Assert.Null(Local.currentlyHeldObjectServer);
        // The ticket is consumed and puts one Sausage into the patch's queue.
        Assert.Equal(new[] { Assets.Sausage }, DropshipQueue);

        // The dropship lands between 39.9 and 40.1 s, taking the queue with it. The doors open
        // within 3.1 s after that.
        EngineLoop.RunFor(39.9f);
        Assert.False(dropship.shipLanded);
        EngineLoop.RunFor(0.2f);
        Assert.True(dropship.shipLanded);
        Assert.Empty(DropshipQueue);
        EngineLoop.RunFor(3.1f);
        Assert.True(dropship.shipDoorsOpened);
        var sausage = Assert.Single(Object.FindObjectsOfType<SausageBehaviour>());
        var spawn = dropship.itemSpawnPositions[0].position;
        // The sausage appears over the dropship's first spawn point; only x and z are compared.
        Assert.Equal(new Vector2(spawn.x, spawn.z), new Vector2(sausage.transform.position.x, sausage.transform.position.z));
    }

    [Fact]
    public void QueuedSausageWaitsInOrbitAndBehindATerminalOrder()
    {
        ItemDropshipPatch.DeliverItemServer(Assets.Sausage);
        HostSession.Leave();
        // While in orbit, the queued sausage does not bring the dropship down even after 45 s.
        EngineLoop.RunFor(45f);
        Assert.False(dropship.shipLanded);

        HostSession.Land(8);
        // A pending terminal order opens the doors within 24 s. The sausage is not part of that
        // delivery and stays queued.
        dropship.playersFirstOrder = true;
        Object.FindObjectOfType<Terminal>().orderedItemsFromTerminal.Add(0);
        EngineLoop.RunFor(24f);
        Assert.True(dropship.shipDoorsOpened);
        Assert.Empty(Object.FindObjectsOfType<SausageBehaviour>());
        Assert.Equal(new[] { Assets.Sausage }, DropshipQueue);
    }

    [Fact]
    public void CheeseGivesAStomachacheThatEndsInAKk()
    {
        Random.InitState(7);
        var cheese = Held<CheeseBehaviour>(Assets.CheeseItem);
        var kks = Kks().Count;
        HostSession.Use(Local);
        Assert.Contains(Assets.EatClip, Played(cheese));
        Assert.Null(Local.currentlyHeldObjectServer);
        Assert.NotNull(Local.GetComponent<StomachacheComponent>());

        var start = Time.time;
        var sounds = Local.movementAudio.played;
        // Eating adds a stomachache. Within 1 to 10.1 s the sprint meter drops below 1.
        Assert.True(EngineLoop.RunUntil(() => Local.sprintMeter < 1f, 11f));
        Assert.InRange(Time.time - start, 1f, 10.1f);
        var began = Time.time;
        var inertia = Local.drunknessInertia;
        EngineLoop.RunFor(5f);
        // Over the next 5 s drunkenness inertia rises and stomachache sounds play on the player's
        // movement audio.
        Assert.True(Local.drunknessInertia > inertia);
        Assert.Contains(sounds, c => Assets.StomachacheClips.Contains(c));
        // A Kk appears 24.9 to 60.1 s after the first symptom. At that point inertia is back to 0,
        // the first fart clip has played, and the Kk is within a unit of the player.
        Assert.True(EngineLoop.RunUntil(() => Kks().Count > kks, 56f));
        Assert.InRange(Time.time - began, 24.9f, 60.1f);
        Assert.Equal(0f, Local.drunknessInertia);
        Assert.Contains(Assets.FartClips[0], sounds);
        Assert.True(Vector3.Distance(Kks().Last().transform.position, Local.transform.position) < 1f);
    }

    [Fact]
    public void KkIsThrownAheadAndExplodesSmallWhereItLands()
    {
        var kk = Hold<KkBehaviour>(Assets.KkItem);
        var blasts = Landmine.Explosions.Count;
        HostSession.Use(Local);
        Assert.Null(Local.currentlyHeldObjectServer);
        EngineLoop.Step();
        Assert.False(kk.hasHitGround);
        // One frame after the throw the Kk is still in the air, partway along z.
        Assert.InRange(kk.transform.position.z, 0.5f, 9.9f);
        while (!kk.hasHitGround)
        {
            // Reseeding on every frame fixes whichever draw decides the landing blast.
            Random.InitState(1);
            EngineLoop.Step();
        }
        Assert.True(Vector3.Distance(PointAhead(), kk.transform.position) < 1e-3f);
        var blast = Assert.Single(Landmine.Explosions.Skip(blasts));
        Assert.Equal(kk.transform.position, blast.position);
        // With seed 1 the blast has no kill range, and the Kk survives it.
        Assert.Equal(0f, blast.killRange);
        EngineLoop.Step();
        Assert.True(kk != null);
    }

    [Fact]
    public void KkExplodesLargeOneTimeIn30AndIsDestroyed()
    {
        var kk = Hold<KkBehaviour>(Assets.KkItem);
        var blasts = Landmine.Explosions.Count;
        HostSession.Use(Local);
        while (!kk.hasHitGround)
        {
            Random.InitState(4);
            EngineLoop.Step();
        }
        var blast = Assert.Single(Landmine.Explosions.Skip(blasts));
        // With seed 4 the large blast comes out: kill range 0.4, damage range 2, 40 damage. The Kk
        // is destroyed a frame later.
        Assert.Equal((0.4f, 2f, 40), (blast.killRange, blast.damageRange, blast.nonLethalDamage));
        EngineLoop.Step();
        Assert.True(kk == null);
    }

    [Fact]
    public void KakahuetIsThrownAhead()
    {
        var nut = Hold<KakahuetBehaviour>(Assets.KakahuetItem);
        HostSession.Use(Local);
        Assert.Null(Local.currentlyHeldObjectServer);
        Assert.True(EngineLoop.RunUntil(() => nut.hasHitGround, 3f));
        Assert.True(Vector3.Distance(PointAhead(), nut.transform.position) < 1e-3f);
    }

    [Fact]
    public void OysterIsConsumableAndHeals70()
    {
        var oyster = Held<OysterBehaviour>(Assets.OysterItem);
        Assert.InRange(oyster.scrapValue, 20, 59);
        Assert.Equal("consommable", oyster.GetComponentInChildren<ScanNodeProperties>().subText);
        Local.health = 20;
        HostSession.Use(Local);
        Assert.Contains(Assets.EatClip, Played(oyster));
        // Healing 70 takes 20 health to 90. The oyster leaves the hand and is destroyed after a
        // frame.
        Assert.Equal(90, Local.health);
        Assert.Null(Local.currentlyHeldObjectServer);
        EngineLoop.Step();
        Assert.True(oyster == null);
    }

    [Fact]
    public void BourseBurstsIntoKksThrownAroundIt()
    {
        var bourse = Hold<BourseBehaviour>(Assets.BourseItem);
        var before = Kks();
        Random.InitState(5);
        HostSession.Use(Local);
        var kks = Kks().Except(before).ToList();
        Random.InitState(5);
        int count = 0;
        // Replays the seeded draws to work out how many Kks to expect. The loop condition draws a
        // fresh Range(4, 15) on each pass, and each Kk uses four draws. This only matches if the
        // bourse draws the same way in the same order.
        for (; count < Random.Range(4, 15); count++) { Random.Range(0, 6); Random.Range(-1f, 1f); Random.Range(-0.4f, 0f); Random.Range(-1f, 1f); }
        Assert.Equal(count, kks.Count);
        Assert.Null(Local.currentlyHeldObjectServer);

        EngineLoop.Step();
        EngineLoop.Step();
        Assert.True(bourse == null);
        // After two frames the bourse is gone, and each Kk is worth 0 to 5 and parented to the
        // elevator.
        Assert.All(kks, k => Assert.InRange(k.scrapValue, 0, 5));
        Assert.All(kks, k => Assert.Equal(StartOfRound.Instance.elevatorTransform, k.transform.parent));
        var targets = kks.Select(k => k.targetFloorPosition).ToList();
        Assert.True(EngineLoop.RunUntil(() => kks.All(k => k == null || k.hasHitGround), 5f));
        // Kks that still exist land at the local positions they were given as targets.
        Assert.All(kks.Where(k => k != null), k => Assert.Contains(k.transform.localPosition, targets));
    }

    [Fact]
    public void BourseDroppedOnTheServerBurstsOneTimeIn20()
    {
        var bourse = Hold<BourseBehaviour>(Assets.BourseItem);
        var before = Kks().Count;
        // Seed 0 makes the server-side drop roll miss, so nothing bursts.
        Random.InitState(0);
        HostSession.Drop(Local);
        EngineLoop.Step();
        Assert.True(bourse != null);
        Assert.Equal(before, Kks().Count);

        HostSession.Grab(Local, bourse);
        Random.InitState(27);
        HostSession.Drop(Local);
        EngineLoop.Step();
        Assert.True(bourse == null);
        // Seed 27 bursts it into at least 4 Kks, the smallest count it can draw.
        Assert.True(Kks().Count >= before + 4);
    }
}
