/*
 * Drives each tarot card effect through the host session. Draw seeds UnityEngine.Random so the
 * deck's weighted pick lands on a chosen card, then uses the deck. The tests then step the engine
 * loop and inspect played audio and video, lights, noises, spawned items and player state. Each
 * test records the engine's exception count when constructed, and most end by asserting it did not
 * grow. Dispose strips what the effects leave on players and in the scene, so the next test starts
 * clean. HostSession's Leave, Kill, Land, Drop and networker ownership changes bring about orbit,
 * death, a new landing, an empty hand and a non-owning peer.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using LCGarriDor.Items;
using LCGarriDor.Patchers;
using LCGarriDor.TarotCard;
using LCGarriDor.UI;
using UnityEngine;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace LCGarriDor.Tests;

public class TarotTests : HostTest, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this baseline lets a test catch only the
    /// exceptions raised during its own run.
    /// </summary>
    private readonly int errors = EngineLoop.Exceptions.Count;

    // The effects' components stay on the players (as in the game); each test starts without them.
    public void Dispose()
    {
        foreach (var player in HostSession.Players)
        {
            // Names go back to "Player" for client 0 and "Player (n)" for the others.
            player.name = player.playerClientId == 0 ? "Player" : $"Player ({player.playerClientId})";
            // The disco ball is the parent of the CozyLights found under the player, even
            // inactive, so that whole object is destroyed.
            if (player.GetComponent<DiscoComponent>() is { } disco) Object.DestroyImmediate(disco.GetComponentInChildren<CozyLights>(true).transform.parent.gameObject);
            var added = new Component[] { player.GetComponent<SpectrumComponent>(), player.GetComponent<RotateComponent>(), player.GetComponent<DiscoComponent>(), player.GetComponent<BarkFartComponent>() };
            // Null entries for effects that never ran are skipped. Every AudioSource on the player
            // goes too, including any an effect added.
            foreach (var c in added.Concat(player.GetComponents<AudioSource>()).Where(c => c != null)) Object.DestroyImmediate(c);
            player.performingEmote = false;
            player.isCrouching = false;
            player.isPlayerControlled = true;
        }
        // Soundboard objects left on the map by Melodie draws are destroyed.
        foreach (var board in Object.FindObjectsOfType<SoundboardOnMapComponent>()) Object.DestroyImmediate(board.gameObject);
        // The local player is put back inside the ship, which the Melodie test moves them out of.
        Local.isInElevator = Local.isInHangarShipRoom = true;
    }

    // Holds a deck and uses it with Random seeded so that the deck's weighted draw picks TCard (and
    // the draws that follow it pass `then`).
    private static TarotAssassinBehaviour Draw<TCard>(PlayerControllerB player = null, Func<bool> then = null)
    {
        player ??= Local;
        var deck = Held<TarotAssassinBehaviour>(Assets.TarotAssassin, player);
        // Cards with zero weight are dropped. `from` is the summed weight of the cards listed
        // before TCard, so a roll in [from, from + weight) picks TCard. For example, weights 5, 3,
        // 2 with TCard second give from 5 and total 10, so rolls 5 to 7 match. This only holds if
        // the deck rolls Random.Range(0, total) first, over the cards in this same order.
        var pool = Assets.TarotAssassinCards.Where(e => e.Value > 0).ToList();
        int from = pool.TakeWhile(e => e.Key != typeof(TCard)).Sum(e => e.Value), total = pool.Sum(e => e.Value);
        // Seeds 0 to 9999 are tried in turn. `then` runs right after the roll, so it sees the
        // values the card's own effect will draw next. First throws if no seed fits.
        int seed = Enumerable.Range(0, 10000).First(s =>
        {
            Random.InitState(s);
            int roll = Random.Range(0, total);
            return roll >= from && roll < from + Assets.TarotAssassinCards[typeof(TCard)] && (then == null || then());
        });
        // Reseeding with the found seed makes the deck's use replay exactly that sequence.
        Random.InitState(seed);
        HostSession.Use(player);
        return deck;
    }

    /// <summary>
    /// Returns every logged play of the clip at or after the given time, with its source, position
    /// and time.
    /// </summary>
    private static AudioPlay[] Heard(AudioClip clip, float since) => AudioSource.PlayedLog.Where(p => p.clip == clip && p.time >= since).ToArray();

    /// <summary>
    /// Within half a unit of the local player counts as dropped at the drawer.
    /// </summary>
    private static bool Near(GrabbableObject item) => Vector3.Distance(item.transform.position, Local.transform.position) < 0.5f;

    // The scare's wait, drawn right after the card, seeded under 5 s.
    private static bool SoonScare() => Random.Range(1f, 120f) < 5f;

    private static float Yaw => Local.thisPlayerBody.eulerAngles.y;

    /// <summary>
    /// Gives the signed yaw change from `from`, wrapped into [-180, 180). For example, Yaw 10 and
    /// from 350 give (-340 + 540) % 360 - 180 = 20.
    /// </summary>
    private static float Turned(float from) => ((Yaw - from) % 360f + 540f) % 360f - 180f;

    [Fact]
    public void DeckPullsTheDrawnCardAndShowsItsLineToTheDrawer()
    {
        var tips = HUDManager.Instance.tipsShown.Count;
        // The drawn card is shown on the deck with its face as first material and the deck back as
        // second. A pull sound plays, and one tip reaches the drawer's HUD.
        var deck = Draw<GarriDorCard>();
        var card = deck.transform.Find("Card").gameObject;
        var mats = card.GetComponent<Renderer>().materials;

        Assert.True(card.activeSelf);
        Assert.Equal(Assets.GarriDorCard.name, mats[0].name);
        Assert.Equal(Assets.TarotAssassinBack.name, mats[1].name);
        Assert.Contains(deck.GetComponent<AudioSource>().played, c => LCTarrotCard.Ressource.Assets.PullCardClips.Contains(c));
        var tip = HUDManager.Instance.tipsShown.Skip(tips).Single();
        Assert.Equal(("GarriDor", "J'ai eu : GarriDor"), (tip.header, tip.body));

        // Three seconds later the card is hidden again.
        EngineLoop.RunFor(3f);
        Assert.False(card.activeSelf);
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Fact]
    public void JsuisouAndPlusTardPlayTheirClipOnTheDeck()
    {
        var deck = Draw<JsuisouCard>();
        EngineLoop.RunFor(3f);
        Assert.Contains(Assets.JeSuisOuClip, deck.GetComponent<AudioSource>().played);

        // Dropping the first deck empties the hand before the next Draw holds another.
        HostSession.Drop(Local);
        deck = Draw<PlusTardCard>();
        EngineLoop.RunFor(3f);
        Assert.Contains(Assets.PlusTardClip, deck.GetComponent<AudioSource>().played);
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Fact]
    public void NWordJumpscaresTheDrawerLaterOneClipAtATime()
    {
        var screen = Assets.JumpscareObj.GetComponent<VideoPlayer>();
        var video = Assets.JumpscareObj.transform.GetChild(0).gameObject;
        var shown = screen.played.Count;
        var start = Time.time;
        // SoonScare makes the seeded wait fall under 5 s.
        Draw<NWordCard>(then: SoonScare);

        // Waits up to 6 s for the screen to play a clip, which must start between 1 and 5.05 s
        // after the draw.
        Assert.True(EngineLoop.RunUntil(() => screen.played.Count > shown, 6f));
        Assert.InRange(Time.time - start, 1f, 5.05f);
        var clip = screen.played.Last();
        Assert.Contains(clip, Assets.NClips);
        Assert.True(video.activeSelf && screen.isPlaying);

        // Calling PlayOnScreen while a clip is playing must not start another one.
        Assets.JumpscareObj.GetComponent<Jumpscare>().PlayOnScreen();
        Assert.Equal(shown + 1, screen.played.Count);
        // Once the clip's length has run out, the video child is hidden.
        EngineLoop.RunFor((float)clip.length + 0.05f);
        Assert.False(video.activeSelf);
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Fact]
    public void NWordScaresOnlyTheDrawersOwnScreen()
    {
        var shown = Assets.JumpscareObj.GetComponent<VideoPlayer>().played.Count;
        // Player 1 draws, so the local jumpscare screen must play nothing.
        Draw<NWordCard>(HostSession.Players[1], SoonScare);
        EngineLoop.RunFor(6f);
        Assert.Equal(shown, Assets.JumpscareObj.GetComponent<VideoPlayer>().played.Count);
    }

    [Fact]
    public void SpectrumLoopsMusicOnTheDrawerWithNoisesUntilOrbit()
    {
        var start = Time.time;
        Draw<SpectrumCard>();
        EngineLoop.RunFor(5f);
        var music = Local.GetComponent<SpectrumComponent>();
        var source = music.GetComponents<AudioSource>().Single(s => Assets.SpectrumMusics.Contains(s.clip));
        Assert.Contains(source.clip, Assets.SpectrumMusics);
        Assert.True(source.loop && music.IsPlaying());
        // Noises emitted at the drawer since the draw, each with range 15 and about 2 s apart.
        // Five seconds allows two or three of them.
        var noises = RoundManager.Instance.audibleNoises.Where(n => n.time > start && n.position == Local.transform.position).ToList();
        Assert.InRange(noises.Count, 2, 3);
        Assert.All(noises, n => Assert.Equal(15f, n.range));
        Assert.InRange(noises[1].time - noises[0].time, 2f, 2.03f);

        // One step after leaving for orbit the music is stopped.
        HostSession.Leave();
        EngineLoop.Step();
        Assert.False(music.IsPlaying());
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Fact]
    public void SpectrumKeepsItsMusicOnASecondDrawAndStopsOnDeath()
    {
        Draw<SpectrumCard>();
        EngineLoop.RunFor(1f);
        var source = Local.GetComponents<AudioSource>().Single(s => Assets.SpectrumMusics.Contains(s.clip));
        HostSession.Drop(Local);
        // A second Spectrum draw must not restart the existing source, which has still played only
        // once.
        Draw<SpectrumCard>();
        EngineLoop.RunFor(1f);
        Assert.Single(source.played);
        HostSession.Kill(Local);
        Assert.False(Local.GetComponent<SpectrumComponent>().IsPlaying());
    }

    [Fact]
    public void RotateSpinsTheDrawerAboutThreeHundredDegreesAndBack()
    {
        var start = Time.time;
        var yaw = Yaw;
        Draw<RotateCard>();
        // The spin must begin between 2 and 10.1 s after the draw.
        Assert.True(EngineLoop.RunUntil(() => Math.Abs(Turned(yaw)) > 0.01f, 11f));
        Assert.InRange(Time.time - start, 2f, 10.1f);
        // Per-step yaw changes are summed until the player faces the starting yaw again. That spin
        // must total 285 to 315 degrees and last about 0.4 s, and must leave the player facing the
        // starting yaw.
        float spun = Turned(yaw), last = Yaw, began = Time.time;
        for (EngineLoop.Step(); Math.Abs(Turned(yaw)) > 0.01f; EngineLoop.Step())
        {
            spun += Turned(last);
            last = Yaw;
        }
        Assert.InRange(spun, 285f, 315.01f);
        Assert.InRange(Time.time - began, 0.38f, 0.43f);
        // Exactly one rotate clip is heard, played from the local player.
        Assert.Equal(Local.transform, Assets.RotateClips.SelectMany(c => Heard(c, start)).Single().source.transform);
        Assert.InRange(Turned(yaw), -0.01f, 0.01f);
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RotateStopsInOrbitAndOnDeath(bool orbit)
    {
        var start = Time.time;
        Draw<RotateCard>();
        // One step lets the effect start before the orbit or death.
        EngineLoop.Step();
        if (orbit) HostSession.Leave();
        else HostSession.Kill(Local);
        // No rotate clip may play in the following 11 s, and rotation is switched off.
        EngineLoop.RunFor(11f);
        Assert.Empty(Assets.RotateClips.SelectMany(c => Heard(c, start)));
        Assert.False(Local.GetComponent<RotateComponent>().canRotate);
    }

    [Fact]
    public void DiscoHangsASpinningLitBallAboveTheDrawerWhoDances()
    {
        Draw<DiscoCard>();
        EngineLoop.RunFor(1f);
        var lights = Local.GetComponentInChildren<CozyLights>();
        // The ball is the parent of the CozyLights under the player. It must not be the template
        // itself and must hang 3 units above the drawer.
        var ball = lights.transform.parent;
        Assert.NotSame(Assets.DiscoBall, ball.gameObject);
        Assert.Equal(Local.transform.position + new Vector3(0f, 3f, 0f), ball.position);
        Assert.All(ball.GetComponentsInChildren<Light>(true), l => Assert.True(l.enabled));
        Assert.True(Local.GetComponent<DiscoComponent>().DiscoActive);
        Assert.True(lights.turnOnAudio.isPlaying);
        Assert.True(Local.performingEmote);
        Assert.Equal(1, Local.playerBodyAnimator.GetInteger("emoteNumber"));
        // About 18 degrees of spin per second.
        var angle = ball.localEulerAngles.y;
        EngineLoop.RunFor(1f);
        Assert.InRange(ball.localEulerAngles.y - angle, 17.5f, 18.5f);
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Fact]
    public void DiscoPlaysItsMusicForADrawerAlreadyDancing()
    {
        // The drawer is already performing emote 1 before drawing.
        Local.performingEmote = true;
        Local.playerBodyAnimator.SetInteger("emoteNumber", 1);
        Draw<DiscoCard>();
        EngineLoop.RunFor(1f);
        Assert.True(Local.GetComponentInChildren<CozyLights>().turnOnAudio.isPlaying);
    }

    [Fact]
    public void DiscoOfAnotherPlayerHangsItsBallWithoutMakingAnyoneDance()
    {
        var other = HostSession.Players[1];
        Draw<DiscoCard>(other);
        EngineLoop.RunFor(1f);
        Assert.True(other.GetComponent<DiscoComponent>().DiscoActive);
        Assert.Equal(other.transform.position + new Vector3(0f, 3f, 0f), other.GetComponentInChildren<CozyLights>().transform.parent.position);
        // Another player's disco shows their ball but starts no emote for them or for the local
        // player.
        Assert.False(other.performingEmote || Local.performingEmote);
    }

    [Fact]
    public void DiscoDanceRestartsOnlyWhileIdle()
    {
        Draw<DiscoCard>();
        EngineLoop.RunFor(1f);
        // The dance is not restarted while the player is crouching. Two steps after standing up it
        // is restarted.
        Local.performingEmote = false;
        Local.isCrouching = true;
        EngineLoop.RunFor(0.5f);
        Assert.False(Local.performingEmote);
        Local.isCrouching = false;
        EngineLoop.Step();
        EngineLoop.Step();
        Assert.True(Local.performingEmote);
    }

    [Theory]
    [InlineData("orbit")]
    [InlineData("death")]
    [InlineData("gone")]
    public void DiscoStopsInOrbitOnDeathOrWhenThePlayerIsGone(string end)
    {
        Draw<DiscoCard>();
        EngineLoop.RunFor(1f);
        // Orbit, death and a player no longer controlled must each end the disco within one step,
        // turning off every light on the ball and its music.
        if (end == "orbit") HostSession.Leave();
        else if (end == "death") HostSession.Kill(Local);
        else Local.isPlayerControlled = false;
        EngineLoop.Step();
        var lights = Local.GetComponentInChildren<CozyLights>();
        Assert.False(Local.GetComponent<DiscoComponent>().DiscoActive);
        Assert.All(lights.transform.parent.GetComponentsInChildren<Light>(true), l => Assert.False(l.enabled));
        Assert.False(lights.turnOnAudio.isPlaying);
    }

    [Fact]
    public void GarriDorAndTheMoolDropTheirItemAtTheDrawer()
    {
        Draw<GarriDorCard>();
        EngineLoop.RunFor(3f);
        var plan = Object.FindObjectsOfType<GarriDorBehaviour>().Single(Near);
        // The plan's value must fall within the item's min to max - 1. The oyster must show the
        // same value in its scan text.
        Assert.InRange(plan.scrapValue, Assets.GarriDor.minValue, Assets.GarriDor.maxValue - 1);
        Assert.True(plan.hasHitGround);

        HostSession.Drop(Local);
        var deck = Draw<TheMoolCard>();
        EngineLoop.RunFor(3f);
        var oyster = Object.FindObjectsOfType<OysterBehaviour>().Single(Near);
        Assert.InRange(oyster.scrapValue, 20, 59);
        Assert.Equal($"Value: ${oyster.scrapValue}", oyster.GetComponent<ScanNodeProperties>().subText);
        Assert.True(oyster.hasHitGround);
        Assert.Contains(Assets.TheMoolClip, deck.GetComponent<AudioSource>().played);
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Fact]
    public void FlashFillsTheGrenadeCacheFirstThenFlashesAtTheDrawer()
    {
        // Both cached grenade values are cleared through reflection so the first draw has to fill
        // them. They are restored in finally for the other tests.
        var explosion = typeof(StunGrenadePatch).GetProperty(nameof(StunGrenadePatch.StunGrenadeExplosion));
        var sfx = typeof(StunGrenadePatch).GetProperty(nameof(StunGrenadePatch.StunGrenadeExplodeSFX));
        var (cachedExplosion, cachedSfx) = (StunGrenadePatch.StunGrenadeExplosion, StunGrenadePatch.StunGrenadeExplodeSFX);
        explosion.SetValue(null, null);
        sfx.SetValue(null, null);
        try
        {
            var start = Time.time;
            Draw<FlashCard>();
            // With the cache empty, a grenade is spawned 500 units below the first inside AI node.
            // Being below -600 sets it apart from other grenades.
            var grenade = Object.FindObjectsOfType<StunGrenadeItem>().Single(g => g.transform.position.y < -600f);
            Assert.Equal(RoundManager.Instance.insideAINodes[0].transform.position + new Vector3(0, -500, 0), grenade.transform.position);
            EngineLoop.Step();
            // One step later the cache holds the stun grenade prefab's explosion. The bang and the
            // flash light both appear at the drawer.
            Assert.Same(HostSession.StunGrenade.spawnPrefab.GetComponent<StunGrenadeItem>().stunGrenadeExplosion, StunGrenadePatch.StunGrenadeExplosion);
            var bang = Heard(StunGrenadePatch.StunGrenadeExplodeSFX, start).Single();
            Assert.Equal(Local.transform.position, bang.position);
            var flash = Object.FindObjectsOfType<Light>().Single(l => l.name.StartsWith("StunGrenadeExplosion"));
            Assert.Equal(Local.transform.position, flash.transform.position);

            // The spawned grenade is gone after 1.2 s, and the flash after 4 s more.
            EngineLoop.RunFor(1.2f);
            Assert.True(grenade == null);
            EngineLoop.RunFor(4f);
            Assert.True(flash == null);

            HostSession.Drop(Local);
            // With the cache already filled, a second draw spawns no grenade but still bangs,
            // making two bangs since the start.
            Draw<FlashCard>();
            Assert.DoesNotContain(Object.FindObjectsOfType<StunGrenadeItem>(), g => g.transform.position.y < -600f);
            EngineLoop.Step();
            Assert.Equal(2, Heard(StunGrenadePatch.StunGrenadeExplodeSFX, start).Length);
            Assert.Equal(errors, EngineLoop.Exceptions.Count);
        }
        finally
        {
            explosion.SetValue(null, cachedExplosion);
            sfx.SetValue(null, cachedSfx);
        }
    }

    [Fact]
    public void WoofBarksThenFartsAtRandomIntervalsWhileLanded()
    {
        var start = Time.time;
        Draw<WoofCard>();
        // Seeding right after the draw fixes the intervals the effect draws from here on.
        Random.InitState(35);
        Assert.True(EngineLoop.RunUntil(() => Heard(Assets.BarkClip, start).Length >= 2, 185f));
        var barks = Heard(Assets.BarkClip, start);
        var farts = Heard(Assets.FartClip, start);
        // Barks come from the player's movement audio. A fart follows the first bark by 0.25 to
        // 0.65 s, and the next bark comes 1.5 to 180.6 s after it.
        Assert.All(barks, b => Assert.Same(Local.movementAudio, b.source));
        Assert.InRange(farts[0].time - barks[0].time, 0.25f, 0.65f);
        Assert.InRange(barks[1].time - barks[0].time, 1.5f, 180.6f);

        HostSession.Leave();
        // Barks starting within a second of leaving are allowed. None may start after that.
        var left = Time.time + 1f;
        EngineLoop.RunFor(14f);
        Assert.Empty(Heard(Assets.BarkClip, left));
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Fact]
    public void WoofDrawnAgainResumesTheBarking()
    {
        Draw<WoofCard>();
        EngineLoop.Step();
        HostSession.Leave();
        EngineLoop.Step();
        // After leaving and landing again, the barking is no longer active. Drawing Woof again
        // switches it back on at once.
        HostSession.Land(8);
        EngineLoop.RunFor(2f);
        Assert.False(Local.GetComponent<BarkFartComponent>().IsActive);
        HostSession.Drop(Local);
        Draw<WoofCard>();
        Assert.True(Local.GetComponent<BarkFartComponent>().IsActive);
    }

    [Fact]
    public void BarksAndSoundboardsAreSentFromAPeerThatDoesNotOwnTheNetworker()
    {
        Draw<MelodieCard>();
        var networker = Utils.Networker.Instance.NetworkObject;
        var node = RoundManager.Instance.outsideAINodes[0].transform.position;
        var start = Time.time;
        // Client 1 owns the networker while the server RPCs are sent. Ownership is handed back to
        // the host even if a call throws.
        networker.ChangeOwnership(1);
        try
        {
            Utils.Networker.Instance.BarkFartServerRpc(true, 0);
            Utils.Networker.Instance.QueueSoundboardServerRpc(0, node);
            EngineLoop.RunFor(1f);
        }
        finally { networker.ChangeOwnership(0); }
        // Exactly one bark is heard, and soundboard clip 0 plays at the first outside node.
        Assert.Single(Heard(Assets.BarkClip, start));
        Assert.Contains(AudioSource.PlayedLog, p => p.time >= start && p.clip == Assets.Soundboards[0] && p.position == node);
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(43)]
    public void MelodieIgnoresASoundboardIndexOutOfRange(int index)
    {
        Draw<MelodieCard>();
        var start = Time.time;
        Utils.Networker.Instance.QueueSoundboardClientRpc(index, Vector3.zero);
        EngineLoop.Step();
        Assert.DoesNotContain(AudioSource.PlayedLog, p => p.time >= start && p.position == Vector3.zero);
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }

    [Fact]
    public void MelodiePlaysSoundboardClipsAtNodesNearPlayersUntilTheShipLeaves()
    {
        var node = RoundManager.Instance.outsideAINodes[3].transform.position;
        // The local player is put outside the ship, 5 units from outside node 3.
        Local.isInElevator = Local.isInHangarShipRoom = false;
        Local.transform.position = node + new Vector3(0f, 0f, 5f);
        var start = Time.time;
        Draw<MelodieCard>();
        // Two draws, by different players, must still leave a single soundboard object on the map.
        Draw<MelodieCard>(HostSession.Players[1]);
        Assert.Single(Object.FindObjectsOfType<SoundboardOnMapComponent>());
        EngineLoop.RunFor(5f);

        var heard = AudioSource.PlayedLog.Where(p => p.time >= start && Assets.Soundboards.Contains(p.clip)).ToList();
        Assert.NotEmpty(heard);
        // Every clip heard must play at an outside AI node within 25 units of the local player.
        Assert.All(heard, p => Assert.InRange(Vector3.Distance(p.position, Local.transform.position), 0f, 25f));
        Assert.All(heard, p => Assert.Contains(RoundManager.Instance.outsideAINodes, n => n.transform.position == p.position));

        // After leaving, the soundboard object is destroyed and no clip plays from then on.
        HostSession.Leave();
        EngineLoop.Step();
        var left = Time.time;
        EngineLoop.RunFor(2f);
        Assert.Empty(Object.FindObjectsOfType<SoundboardOnMapComponent>());
        Assert.DoesNotContain(AudioSource.PlayedLog, p => p.time > left && Assets.Soundboards.Contains(p.clip));
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    }
}
