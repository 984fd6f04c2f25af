/*
 * Tests the plug-in's patches inside the shared host session. A stun grenade that explodes with a
 * damaging shockwave records its time and position in the static StunGrenadePatch.boomPositions,
 * and a later blast death near a recent boom plays the faux clip there. A player's own death
 * resets his voice distortion, low-quality view, spectrum music and spinning. Landing adds the
 * screams to an inside ambience and can swap the scrap table, and the TV gets the Tintin clip
 * appended. Because boomPositions, Assets, ShieldDict and the play logs outlive a test, the
 * helpers and finally blocks put back whatever a test changes.
 */
using System.Collections.Generic;
using System.Linq;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using LCGarriDor.Patchers;
using LCGarriDor.Utils;
using UnityEngine;
using UnityEngine.Video;
using Xunit;
using Logger = BepInEx.Logging.Logger;

namespace LCGarriDor.Tests;

public class PatchTests : HostTest
{
    /// <summary>
    /// Only entries logged after index from are checked, so a test saves PlayedLog.Count before
    /// acting and plays left in the shared log by earlier tests are ignored.
    /// </summary>
    private static List<AudioPlay> FauxPlays(int from) =>
        AudioSource.PlayedLog.Skip(from).Where(p => p.clip == Assets.LeFauxClip).ToList();

    // Runs the body with boomPositions emptied, then puts the plug-in's entries back.
    private static void WithBooms(System.Action body)
    {
        // The entries are copied into a list before Clear, so the restore can still read them; the
        // finally block restores them even when an assertion in the body throws.
        var saved = StunGrenadePatch.boomPositions.ToList();
        StunGrenadePatch.boomPositions.Clear();
        try { body(); }
        finally
        {
            StunGrenadePatch.boomPositions.Clear();
            // Keys are the boom times and values the positions, so each saved pair goes back under
            // its own time.
            foreach (var (time, pos) in saved) StunGrenadePatch.boomPositions[time] = pos;
        }
    }

    [Fact]
    public void BlastDeathFromAHeldStunGrenadePlaysTheFauxClipThereAQuarterSecondLater() => WithBooms(() =>
    {
        var grenade = Held<StunGrenadeItem>(HostSession.StunGrenade);
        grenade.spawnDamagingShockwave = true;
        // The 100 health set by HostTest minus 60 leaves 40, so the player's own shockwave is
        // expected to kill him within the 3 s allowed.
        HostSession.Damage(Local, 60);
        int played = AudioSource.PlayedLog.Count, errors = EngineLoop.Exceptions.Count;

        HostSession.Use(Local);
        Assert.True(EngineLoop.RunUntil(() => Local.isPlayerDead, 3f));
        Assert.Equal(CauseOfDeath.Blast, Local.causeOfDeath);
        // Assert.Single checks that exactly one boom was recorded and returns it as a (time,
        // position) pair.
        var (boomTime, boomPos) = Assert.Single(StunGrenadePatch.boomPositions);
        Assert.Equal(boomPos + Vector3.up * 0.2f, Landmine.Explosions.Last().position);
        // Nothing has played yet at the moment of death: the clip comes later.
        Assert.Empty(FauxPlays(played));

        EngineLoop.RunFor(0.3f);
        var faux = Assert.Single(FauxPlays(played));
        Assert.Equal(boomPos, faux.position);
        // The faux clip starts 0.25 to 0.27 s after the boom; the small window absorbs frame
        // steps.
        Assert.InRange(faux.time - boomTime, 0.25f, 0.27f);
        EngineLoop.RunFor(Assets.LeFauxClip.length + 1f);
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // see, so the source has been destroyed once the clip has ended.
        Assert.True(faux.source == null);
        Assert.Equal(errors, EngineLoop.Exceptions.Count);
    });

    /// <summary>
    /// With chance 100 and no shockwave the grenade explodes harmlessly; with chance 0 and a
    /// shockwave it never explodes. In both cases nothing is recorded.
    /// </summary>
    [Theory]
    [InlineData(100f, false)]
    [InlineData(0f, true)]
    public void OnlyAGrenadeThatExplodesWithADamagingShockwaveIsKept(float chanceToExplode, bool shockwave) => WithBooms(() =>
    {
        // Seeding Unity's Random makes the grenade's explode draw the same on every run.
        Random.InitState(3);
        var grenade = Held<StunGrenadeItem>(HostSession.StunGrenade);
        grenade.chanceToExplode = chanceToExplode;
        grenade.spawnDamagingShockwave = shockwave;
        HostSession.Use(Local);
        EngineLoop.RunFor(grenade.TimeToExplode + 0.1f);

        Assert.Equal(chanceToExplode >= 100f, grenade.hasExploded);
        Assert.Empty(StunGrenadePatch.boomPositions);
    });

    /// <summary>
    /// The thrown grenade is run to 0.1 s before it explodes, then two booms are planted. When it
    /// goes off, the one planted five seconds back is just over five seconds old and is dropped,
    /// while the 4.8 s one is kept. Sorting by time puts that older kept boom before the new boom
    /// at the grenade.
    /// </summary>
    [Fact]
    public void AnExplosionDropsBlastsOlderThanFiveSeconds() => WithBooms(() =>
    {
        var grenade = Held<StunGrenadeItem>(HostSession.StunGrenade);
        grenade.spawnDamagingShockwave = true;
        HostSession.Use(Local);
        HostSession.Drop(Local);
        EngineLoop.RunFor(grenade.TimeToExplode - 0.1f);
        StunGrenadePatch.boomPositions[Time.time - 5f] = Vector3.one;
        StunGrenadePatch.boomPositions[Time.time - 4.8f] = Vector3.zero;

        Assert.True(EngineLoop.RunUntil(() => grenade.hasExploded, 0.5f));
        Assert.Equal(new[] { Vector3.zero, grenade.transform.position }, StunGrenadePatch.boomPositions.OrderBy(b => b.Key).Select(b => b.Value));
    });

    /// <summary>
    /// Cases: 0.29 s old and 19.9 units away plays the clip; 0.31 s, 20.1 units or a non-blast
    /// cause each play nothing.
    /// </summary>
    [Theory]
    [InlineData(0.29f, 19.9f, CauseOfDeath.Blast, true)]
    [InlineData(0.31f, 0f, CauseOfDeath.Blast, false)]
    [InlineData(0f, 20.1f, CauseOfDeath.Blast, false)]
    [InlineData(0f, 0f, CauseOfDeath.Electrocution, false)]
    public void FauxOnlyForABlastDeathWithinPointThreeSecondsAndTwentyUnits(float age, float distance, CauseOfDeath cause, bool faux) => WithBooms(() =>
    {
        var boom = Local.transform.position + Vector3.forward * distance;
        // Keying the boom at Time.time - age makes it exactly age seconds old when the kill
        // happens.
        StunGrenadePatch.boomPositions[Time.time - age] = boom;
        int played = AudioSource.PlayedLog.Count;

        HostSession.Kill(Local, cause);
        // 0.3 s covers the quarter-second delay measured in the first test.
        EngineLoop.RunFor(0.3f);

        Assert.True(Local.isPlayerDead);
        // The clip plays at the boom's position, not at the dead player's.
        Assert.Equal(faux ? new[] { boom } : new Vector3[0], FauxPlays(played).Select(p => p.position));
    });

    /// <summary>
    /// LeFauxClip is nulled only inside the try and put back in finally, so later tests still have
    /// it; the blast death must then log the exact text "LeFauxClip null" and play nothing.
    /// </summary>
    [Fact]
    public void WithoutTheFauxClipABlastDeathWarnsAndPlaysNothing() => WithBooms(() =>
    {
        var clip = Assets.LeFauxClip;
        StunGrenadePatch.boomPositions[Time.time] = Local.transform.position;
        int played = AudioSource.PlayedLog.Count, logged = Logger.History.Count;
        Assets.LeFauxClip = null;
        try
        {
            HostSession.Kill(Local, CauseOfDeath.Blast);
            EngineLoop.RunFor(0.3f);
        }
        finally { Assets.LeFauxClip = clip; }

        Assert.Contains(Logger.History.Skip(logged), e => e.Data.ToString() == "LeFauxClip null");
        Assert.Empty(FauxPlays(played));
    });

    /// <summary>
    /// Holds the components WithEffects sets up, so the body can check their state after a death.
    /// </summary>
    private sealed class Effects
    {
        public AudioDistortionFilter Voice;
        public LowQComponent LowQ;
        public SpectrumComponent Spectrum;
        public RotateComponent Rotate;
    }

    // Gives the local player a voice at 0.8 distortion, the low-quality view, spectrum music and
    // spinning (through the plug-in's RPCs), runs the body, then takes all of it away again.
    private static void WithEffects(System.Action<Effects> body)
    {
        // This snapshot is what the finally block compares against, so it removes only the
        // components added here.
        var before = Local.GetComponents<Component>().ToList();
        // A fresh voice source is given to Local before his distortion filter is fetched, then
        // unassigned and destroyed in finally.
        var voice = new GameObject("voice").AddComponent<AudioSource>();
        Local.currentVoiceChatAudioSource = voice;
        try
        {
            var effects = new Effects { Voice = PlayerDistortionManager.GetFilterForPlayer(Local) };
            effects.Voice.distortionLevel = 0.8f;
            effects.LowQ = Local.gameObject.AddComponent<LowQComponent>();
            // After the RPCs, 0.1 s of engine time passes before the spectrum and rotate
            // components are fetched from Local and checked as running.
            Networker.Instance.SpectrumServerRpc(0);
            Networker.Instance.RotateServerRpc(0);
            EngineLoop.RunFor(0.1f);
            effects.LowQ.DowngradeQuality();
            effects.Spectrum = Local.GetComponent<SpectrumComponent>();
            effects.Rotate = Local.GetComponent<RotateComponent>();
            Assert.True(effects.Spectrum.IsPlaying() && effects.Rotate.canRotate);
            body(effects);
        }
        finally
        {
            Local.currentVoiceChatAudioSource = null;
            Object.Destroy(voice.gameObject);
            // A LowQComponent added here is switched back to full quality before every added
            // component is destroyed.
            if (Local.GetComponent<LowQComponent>() is { } lowQ && !before.Contains(lowQ)) lowQ.UpgradeQuality();
            foreach (var c in Local.GetComponents<Component>().Except(before)) Object.Destroy(c);
            // Object.Destroy takes effect at the end of the frame, so one step leaves the player
            // clean for the next test.
            EngineLoop.Step();
        }
    }

    [Fact]
    public void TheOwnersDeathResetsVoiceDistortionLowQualitySpectrumAndSpinning() => WithEffects(e =>
    {
        // Kill with no cause given. After it, the camera and the HUD screen must both show the
        // LowQComponent's defaultTexture again.
        HostSession.Kill(Local);

        Assert.Equal(0f, e.Voice.distortionLevel);
        Assert.False(e.LowQ.IsLowQ());
        Assert.Same(e.LowQ.defaultTexture, Local.gameplayCamera.targetTexture);
        Assert.Same(e.LowQ.defaultTexture, HUDManager.Instance.playerScreenTexture.texture);
        Assert.False(e.Spectrum.IsPlaying());
        Assert.False(e.Rotate.canRotate);
    });

    [Fact]
    public void ADeathAShieldCancelsLeavesTheEffectsRunning() => WithEffects(e =>
    {
        // A shield count of 1 for Local makes the blast kill get cancelled; the entry is removed
        // in finally even if the kill throws.
        PlayerControllerBPatch.ShieldDict[Local.playerClientId] = 1;
        try { HostSession.Kill(Local, CauseOfDeath.Blast); }
        finally { PlayerControllerBPatch.ShieldDict.Remove(Local.playerClientId); }

        Assert.False(Local.isPlayerDead);
        Assert.Equal(0.8f, e.Voice.distortionLevel);
        Assert.True(e.LowQ.IsLowQ());
        Assert.True(e.Spectrum.IsPlaying() && e.Rotate.canRotate);
    });

    [Fact]
    public void AnotherPlayersDeathLeavesHisVoiceDistortion()
    {
        // Only the dying player's own distortion is reset: the second player's filter keeps 0.8
        // through his death, and is zeroed in finally.
        var other = HostSession.Players[1];
        var filter = PlayerDistortionManager.GetFilterForPlayer(other);
        filter.distortionLevel = 0.8f;
        try
        {
            HostSession.Kill(other);
            Assert.True(other.isPlayerDead);
            Assert.Equal(0.8f, filter.distortionLevel);
        }
        finally { filter.distortionLevel = 0f; }
    }

    /// <summary>
    /// Landing twice on the same level must append the six distinct scream clips exactly once, so
    /// the second landing leaves the array unchanged; finally restores the original array.
    /// </summary>
    [Fact]
    public void ANewFloorAddsTheSixScreamsToTheInsideAmbienceOnce()
    {
        var library = StartOfRound.Instance.levels[2].levelAmbienceLibrary;
        var before = library.insideAmbience;
        try
        {
            HostSession.Leave();
            HostSession.Land(2);
            Assert.Same(library, SoundManager.Instance.currentLevelAmbience);
            Assert.Equal(6, Assets.ScreamClips.Distinct().Count(c => c != null));
            Assert.Equal(before.Concat(Assets.ScreamClips), library.insideAmbience);

            HostSession.Leave();
            HostSession.Land(2);
            Assert.Equal(before.Concat(Assets.ScreamClips), library.insideAmbience);
        }
        finally { library.insideAmbience = before; }
    }

    [Theory]
    [InlineData(5, true)]
    [InlineData(6, false)]
    public void ALandingDrawOfAtMostFiveSpawnsOnlyThePlanThenTheTableIsBack(int draw, bool special)
    {
        var round = StartOfRound.Instance;
        var seed = round.randomMapSeed;
        var level = round.levels[8];
        var table = level.spawnableScrap;
        try
        {
            HostSession.Leave();
            // The test assumes the landing draw is the first Next(0, 100) of a System.Random
            // seeded with randomMapSeed + 5, and searches the seeds below 100000 for one whose
            // draw equals the case's value.
            round.randomMapSeed = Enumerable.Range(0, 100000).First(s => new System.Random(s + 5).Next(0, 100) == draw);
            // Counting before landing limits the check to scrap spawned by this landing.
            int before = RoundManager.Instance.spawnedScrap.Count;
            HostSession.Land(8);

            var spawned = RoundManager.Instance.spawnedScrap.Skip(before).Select(g => g.itemProperties).ToList();
            Assert.NotEmpty(spawned);
            // A draw of 5 spawns only GarriDor; a draw of 6 spawns at least one other item. Either
            // way the level keeps the same table object afterwards.
            Assert.Equal(special, spawned.All(i => i == Assets.GarriDor));
            Assert.Same(table, level.spawnableScrap);
        }
        finally { round.randomMapSeed = seed; }
    }

    [Fact]
    public void TheTvEndsWithTheTintinClipOnceAndPlaysItAfterTheClipBefore()
    {
        // One step after finding the TV lets the clips be appended; a second step must leave the
        // very same arrays, so nothing is appended twice.
        var tv = Object.FindObjectOfType<TVScript>();
        EngineLoop.Step();
        var clips = tv.tvClips;
        var audio = tv.tvAudioClips;
        Assert.Same(Assets.TintinClip, clips[^1]);
        Assert.Same(Assets.TintinAudio, audio[^1]);
        Assert.Single(clips, c => c == Assets.TintinClip);
        Assert.Single(audio, c => c == Assets.TintinAudio);
        EngineLoop.Step();
        Assert.Same(clips, tv.tvClips);
        Assert.Same(audio, tv.tvAudioClips);

        try
        {
            tv.currentClip = clips.Length - 2;
            tv.TurnTVOnOff(true);
            // Starting on the second-to-last clip, the wait allows that clip's audio length plus 1
            // s for the TV to move on to the Tintin clip.
            Assert.True(EngineLoop.RunUntil(() => tv.video.clip == Assets.TintinClip, audio[^2].length + 1f));
            Assert.Same(Assets.TintinClip, VideoPlayer.PlayedLog.Last().clip);
            Assert.Same(Assets.TintinAudio, tv.tvSFX.clip);
            Assert.True(tv.tvSFX.isPlaying);
        }
        finally
        {
            tv.TurnTVOnOff(false);
            tv.currentClip = 0;
        }

        // A TV of a game started later is a new object, and it gets the clip as well.
        var later = new GameObject("Television").AddComponent<TVScript>();
        EngineLoop.Step();
        // A TV created bare, with no clips of its own, ends up with exactly the Tintin clip and
        // its audio after one step.
        Assert.Equal([Assets.TintinClip], later.tvClips);
        Assert.Equal([Assets.TintinAudio], later.tvAudioClips);
        Object.Destroy(later.gameObject);
    }
}
