/*
 * Tests each of the plug-in's items by driving uses, drops and engine time in the host session,
 * with Local at the origin and player 1 twenty units away along x unless a test moves them. Where
 * an item draws from Unity's Random, the test seeds it with InitState. Where it draws from a
 * private System.Random field, Set swaps in a Draws object that returns fixed values. Heard and
 * Noises read back what the item played and which noises it made. Every object a test creates is
 * tracked and destroyed in Dispose, which also undoes mute and distortion and asserts that no
 * engine exception occurred since the test object was created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Items;
using UnityEngine;
using UnityEngine.Video;
using Xunit;
using static HostSession;
using static UnityEngine.EngineLoop;

namespace LCGarriDor.Tests;

public class SoundItemTests : HostTest, System.IDisposable
{
    /// <summary>
    /// Including Static and NonPublic lets Set reach private fields whether instance or static.
    /// </summary>
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private readonly List<Object> spawned = new();
    private readonly int exceptions = Exceptions.Count;
    public SoundItemTests()
    {
        // Player 1 is placed twenty units off along x so he is out of the items' reach unless a
        // test moves him.
        Place(Local, Vector3.zero);
        Place(P1, new Vector3(20f, 0f, 0f));
    }

    public void Dispose()
    {
        // A live tracked component has its whole GameObject destroyed; anything else, including a
        // component already destroyed by the test, is passed to Destroy as it is.
        foreach (var o in spawned) Object.Destroy(o is Component c && c != null ? c.gameObject : o);
        StartOfRound.Instance.voiceChatModule.IsMuted = false;
        // Casque tests leave player 1's filter distorted on failure, so it is zeroed before the
        // next test.
        var filter = P1.currentVoiceChatAudioSource.GetComponent<AudioDistortionFilter>();
        if (filter != null) filter.distortionLevel = 0f;
        Step();
        // The count compared here was taken when the test object was created.
        Assert.Equal(exceptions, Exceptions.Count);
    }

    private static PlayerControllerB P1 => Players[1];
    private static string[] Tips => HUDManager.Instance.controlTipLines;
    /// <summary>
    /// The local player's voice state is the one Speak switches on and off.
    /// </summary>
    private static Dissonance.VoicePlayerState Voice => StartOfRound.Instance.voiceChatModule.FindPlayer("LocalPlayer");

    private T Hold<T>(Item item, PlayerControllerB player = null) where T : GrabbableObject => Track(Held<T>(item, player));

    private T Track<T>(T o) where T : Object { spawned.Add(o); return o; }

    private EnemyAI Enemy(Vector3 at, int hp = 150) => Track(SpawnEnemy<EnemyAI>(at, hp));

    private static void Place(PlayerControllerB p, Vector3 pos) => p.TeleportPlayer(pos, true, 0f);

    private static void Set(object o, string field, object value) => o.GetType().GetField(field, Private)!.SetValue(o, value);

    /// <summary>
    /// Clips from the played lists of every AudioSource on the object, joined in component order.
    /// </summary>
    private static List<AudioClip> Heard(Component c) => c.GetComponents<AudioSource>().SelectMany(s => s.played).ToList();

    /// <summary>
    /// Keeps noises since since with exactly this range and loudness within 2 units of the object,
    /// as seconds after since.
    /// </summary>
    private static List<float> Noises(Component at, float since, float range, float loudness) =>
        RoundManager.Instance.audibleNoises
            .Where(n => n.time >= since && n.range == range && n.loudness == loudness && Vector3.Distance(n.position, at.transform.position) < 2f)
            .Select(n => n.time - since).ToList();

    /// <summary>
    /// For example, a gap of 1.5 accepts successive noises 1.49 to 1.55 s apart.
    /// </summary>
    private static void AssertEvery(List<float> times, int count, float gap)
    {
        Assert.Equal(count, times.Count);
        // Skip(1).Zip pairs each time with the one before it.
        Assert.All(times.Skip(1).Zip(times), t => Assert.InRange(t.First - t.Second, gap - 0.01f, gap + 0.05f));
    }

    /// <summary>
    /// The speaking state is reset in finally, so a failing run never leaves the voice on.
    /// </summary>
    private static void Speak(float seconds, float amplitude = 0.5f)
    {
        (Voice.IsSpeaking, Voice.Amplitude) = (true, amplitude);
        try { RunFor(seconds); }
        finally { (Voice.IsSpeaking, Voice.Amplitude) = (false, 0f); }
    }

    // GarriDor's own System.Random draws, in order (the last one repeats).
    private sealed class Draws(params int[] values) : System.Random
    {
        private int next;
        /// <summary>
        /// Math.Min clamps the index at the last value, which is why the last one repeats.
        /// </summary>
        public override int Next(int minValue, int maxValue) => values[System.Math.Min(next++, values.Length - 1)];
    }

    /// <summary>
    /// Each 0.12 s run lets the tips refresh. With no target ahead they are the item's own
    /// toolTips, or empty when it has none. With player 1 2.5 units ahead, or with player 1 moved
    /// away and an enemy 3 units ahead, the second line names the target. After Leave the second
    /// line says the item can't be used now.
    /// </summary>
    [Fact]
    public void GarriDorHeldLooksAheadAndSetsTheControlTips()
    {
        Hold<GarriDorBehaviour>(Assets.GarriDor);
        RunFor(0.12f);
        Assert.Equal(Assets.GarriDor.toolTips ?? [], Tips);
        Place(P1, new Vector3(0f, 0f, 2.5f));
        RunFor(0.12f);
        Assert.Equal(["Drop GarriDor : [G]", "Executer le plan sur Player #1 : [LMB]"], Tips);
        Place(P1, new Vector3(20f, 0f, 0f));
        Enemy(new Vector3(0f, 0f, 3f));
        RunFor(0.12f);
        Assert.Equal("Executer le plan sur l'ennemi : [LMB]", Tips[1]);
        Leave();
        RunFor(0.12f);
        Assert.Equal("Impossible d'utiliser maintenant", Tips[1]);
    }

    [Fact]
    public void GarriDorUsedOnAPlayerKillsHimPlaysThePlanAndIsLost()
    {
        // Player 1 stands 2.5 units behind Local and faces +z, so Local is right in front of him.
        Place(P1, new Vector3(0f, 0f, -2.5f));
        var plan = Hold<GarriDorBehaviour>(Assets.GarriDor, P1);
        // Player 1's client is not in this process: the host runs his side of the use.
        plan.NetworkObject.ChangeOwnership(0);
        // Draws 50 then 80 make the use kill Local by Kicking, play PlanClips[4] once with a
        // single noise of range 13 and loudness 0.8, and destroy the item by the next step.
        Set(plan, "rng", new Draws(50, 80));
        var t0 = Time.time;
        Use(P1);
        Assert.True(Local.isPlayerDead);
        Assert.Equal(CauseOfDeath.Kicking, Local.causeOfDeath);
        Assert.Equal([Assets.PlanClips[4]], Heard(plan));
        Assert.Single(Noises(plan, t0, 13f, 0.8f));
        Step();
        Assert.True(plan == null);
    }

    [Fact]
    public void GarriDorHitsAnEnemyFor100OrOneTimeInTenKillsItsHolder()
    {
        // With draws 10 and 81 the enemy loses 100 of 250 health and the item stays active. With 9
        // and 81 the holder dies by Kicking and the enemy is untouched. Both uses play
        // PlanClips[4].
        var enemy = Enemy(new Vector3(0f, 0f, 2.5f), 250);
        var plan = Hold<GarriDorBehaviour>(Assets.GarriDor);
        Set(plan, "rng", new Draws(10, 81));
        Use(Local);
        Assert.Equal(150, enemy.enemyHP);
        Assert.False(plan.deactivated);
        Set(plan, "rng", new Draws(9, 81));
        Use(Local);
        Assert.True(Local.isPlayerDead);
        Assert.Equal(CauseOfDeath.Kicking, Local.causeOfDeath);
        Assert.Equal(150, enemy.enemyHP);
        Assert.Equal([Assets.PlanClips[4], Assets.PlanClips[4]], Heard(plan));
    }

    [Fact]
    public void GarriDorFacingAnEnemyBehindAWallOnlyPlaysTheClip()
    {
        var enemy = Enemy(new Vector3(0f, 0f, 3f));
        // A 4 by 3 wall on layer 8, 0.2 thick at z 2, stands between Local and the enemy at z 3.
        // The tips stay the default ones, and a use only plays the clip, hurting no one.
        var box = Track(new GameObject("Wall") { layer = 8 }).AddComponent<BoxCollider>();
        (box.transform.position, box.center, box.size) = (new Vector3(0f, 0f, 2f), new Vector3(0f, 1.5f, 0f), new Vector3(4f, 3f, 0.2f));
        var plan = Hold<GarriDorBehaviour>(Assets.GarriDor);
        Set(plan, "rng", new Draws(50, 0));
        RunFor(0.12f);
        Assert.Equal(Assets.GarriDor.toolTips ?? [], Tips);
        Use(Local);
        Assert.Equal(150, enemy.enemyHP);
        Assert.False(Local.isPlayerDead || plan.deactivated);
        Assert.Equal([Assets.PlanClips[4]], Heard(plan));
    }

    [Fact]
    public void GarriDorLeftAlonePlaysRandomPlanClipsWithNoise()
    {
        // Spawned lying on the floor, not held. After one step, both its random and rng fields are
        // swapped out. Polling every 0.25 s for up to 125 s, it must play PlanClips[7] with one
        // noise of 15/0.7 and one of 13/0.8.
        var plan = Track((GarriDorBehaviour)SpawnItem(Assets.GarriDor, new Vector3(0f, 0f, 2f)));
        Step();
        Set(plan, "random", new Draws(0));
        Set(plan, "rng", new Draws(7));
        var t0 = Time.time;
        Assert.True(RunUntil(() => Heard(plan).Count > 0, 125f, 0.25f));
        Assert.Equal([Assets.PlanClips[7]], Heard(plan));
        Assert.Single(Noises(plan, t0, 15f, 0.7f));
        Assert.Single(Noises(plan, t0, 13f, 0.8f));
    }

    [Fact]
    public void CasqueUsePlaysAClipWithNoiseThreeSecondsApartAndNeverBreaksInOrbit()
    {
        // With seed 1 a use plays LorrabexClips[4] with a 25/0.9 noise, and a second use 1 s later
        // plays nothing. After Leave, seed 18, which breaks a casque on the moon in the next test,
        // only plays a second clip and leaves it active.
        var casque = Hold<CasqueBehaviour>(Assets.MicroLorrabex);
        var t0 = Time.time;
        Random.InitState(1);
        Use(Local);
        Assert.Equal([Assets.LorrabexClips[4]], Heard(casque));
        Assert.Single(Noises(casque, t0, 25f, 0.9f));
        RunFor(1f);
        Use(Local);
        Assert.Single(Heard(casque));
        RunFor(10.1f);
        Leave();
        Random.InitState(18);
        Use(Local);
        Assert.Equal(2, Heard(casque).Count);
        Assert.False(casque.deactivated);
    }

    [Fact]
    public void CasqueBreaksOneTimeInTwentyIntoTwoHalvesWorthHalfItsValue()
    {
        var casque = Hold<CasqueBehaviour>(Assets.MicroLorrabex);
        // A value of 91 halves to 45 per half, using integer division. Seed 18 destroys the casque
        // without a sound and leaves a left and a right half within 2 units, sorted by item name
        // for the check.
        casque.SetScrapValue(91);
        var audio = casque.GetComponent<AudioSource>();
        var at = casque.transform.position;
        Random.InitState(18);
        Use(Local);
        RunFor(0.5f);
        Assert.True(casque == null);
        Assert.Empty(audio.played);
        var halves = Object.FindObjectsOfType<GrabbableObject>()
            .Where(g => g.itemProperties == Assets.LeftHeadsetItem || g.itemProperties == Assets.RightHeadsetItem).Select(Track).ToList();
        Assert.Equal([Assets.LeftHeadsetItem, Assets.RightHeadsetItem], halves.Select(h => h.itemProperties).OrderBy(i => i.itemName));
        Assert.All(halves, h => Assert.Equal(45, h.scrapValue));
        Assert.All(halves, h => Assert.InRange(Vector3.Distance(h.transform.position, at), 0f, 2f));
    }

    [Fact]
    public void CasqueDistortsItsHolderVoiceForOthersUntilHisLastOneIsDropped()
    {
        // Player 1 holds two casques; the server RPCs stand in for his client's grab and drop
        // messages. Dropping the second keeps 0.8 because the first is still carried; only
        // dropping the first brings the level back to 0.
        var first = Hold<CasqueBehaviour>(Assets.MicroLorrabex, P1);
        var second = Hold<CasqueBehaviour>(Assets.MicroLorrabex, P1);
        // What player 1's client sends on grabbing and dropping reaches the host.
        second.ItemGrabServerRpc(P1.playerClientId);
        var filter = P1.currentVoiceChatAudioSource.GetComponent<AudioDistortionFilter>();
        Assert.Equal(0.8f, filter.distortionLevel);
        Drop(P1);
        second.ItemDropServerRpc(P1.playerClientId);
        Assert.Equal(0.8f, filter.distortionLevel);
        SwitchSlot(P1, System.Array.IndexOf(P1.ItemSlots, first));
        Drop(P1);
        first.ItemDropServerRpc(P1.playerClientId);
        Assert.Equal(0f, filter.distortionLevel);
    }

    /// <summary>
    /// Each use comes after a wait of over 3 s. The first plays RiseSfx and sets isGoingUp. Seed 1
    /// then plays FunnySfx and sets doFunny, which clears within 1.1 s. Seed 2 plays DownSfx and
    /// clears isGoingUp.
    /// </summary>
    [Fact]
    public void HandRisesThenDoesItsFunnyMoveOrGoesDownThreeSecondsApart()
    {
        var hand = Hold<HandBehaviour>(Assets.HandItem);
        var animator = hand.GetComponentInChildren<Animator>();
        RunFor(3.1f);
        Use(Local);
        Assert.Equal([HandBehaviour.RiseSfx], Heard(hand));
        Assert.True(animator.GetBool("isGoingUp"));
        RunFor(3.1f);
        Random.InitState(1);
        Use(Local);
        Assert.Equal(HandBehaviour.FunnySfx, Heard(hand).Last());
        Assert.True(animator.GetBool("doFunny"));
        RunFor(1.1f);
        Assert.False(animator.GetBool("doFunny"));
        RunFor(2.1f);
        Random.InitState(2);
        Use(Local);
        Assert.Equal(HandBehaviour.DownSfx, Heard(hand).Last());
        Assert.False(animator.GetBool("isGoingUp"));
    }

    [Fact]
    public void KeyboardPlaysAKeyClipWithNoiseEverySecondWhileItSounds()
    {
        // After a 5.1 s wait, seed 1 plays KeyboardClips[4], and a use 1 s later is ignored.
        // Noises of 40/0.85 start at 0 and repeat every second while the clip sounds, so a 3.2 s
        // clip would give 4 noises, at 0, 1, 2 and 3 s.
        var keyboard = Hold<KeyboardBehaviour>(Assets.KeyboardItem);
        RunFor(5.1f);
        var t0 = Time.time;
        Random.InitState(1);
        Use(Local);
        Assert.Equal([Assets.KeyboardClips[4]], Heard(keyboard));
        RunFor(1f);
        Use(Local);
        Assert.Single(Heard(keyboard));
        RunFor(Assets.KeyboardClips[4].length + 1f);
        var times = Noises(keyboard, t0, 40f, 0.85f);
        Assert.Equal(0f, times[0]);
        AssertEvery(times, (int)System.Math.Ceiling(Assets.KeyboardClips[4].length), 1f);
    }

    [Fact]
    public void ScreenPlaysTransitionClipTransitionWithItsScreenOnAndNoise()
    {
        // Seed 51 plays the transition, ScreenClips[19] and the transition again, with material
        // slot 1 on until it turns off within 12 s, and seven 17/0.6 noises 1.5 s apart.
        var screen = Hold<ScreenBehaviour>(Assets.ScreenItem);
        var video = screen.GetComponent<VideoPlayer>();
        var renderer = screen.GetComponentInChildren<MeshRenderer>();
        var t0 = Time.time;
        Random.InitState(51);
        Use(Local);
        Assert.Equal(Assets.ScreenOnMat, renderer.sharedMaterials[1]);
        Assert.True(RunUntil(() => renderer.sharedMaterials[1] == Assets.ScreenOffMat, 12f));
        Assert.False(video.isPlaying);
        Assert.Equal([Assets.TransitionClip, Assets.ScreenClips[19], Assets.TransitionClip], video.played);
        AssertEvery(Noises(screen, t0, 17f, 0.6f), 7, 1.5f);
    }

    [Fact]
    public void NoScreenStartsWhileAnotherPlays()
    {
        // While the first screen plays, the second ignores a use. Once the first stops, the second
        // starts with its transition. Despawning the second mid-clip lets the first start again:
        // its three earlier plays plus the new transition make four.
        var first = Hold<ScreenBehaviour>(Assets.ScreenItem);
        Random.InitState(51);
        Use(Local);
        Pocket(Local);
        var video = Hold<ScreenBehaviour>(Assets.ScreenItem).GetComponent<VideoPlayer>();
        Use(Local);
        Assert.Empty(video.played);
        Assert.True(RunUntil(() => !first.GetComponent<VideoPlayer>().isPlaying, 12f));
        Use(Local);
        Assert.Equal([Assets.TransitionClip], video.played);

        // The playing screen is despawned mid-clip: the first one plays again.
        video.GetComponent<Unity.Netcode.NetworkObject>().Despawn();
        Step();
        SwitchSlot(Local, 0);
        Use(Local);
        Assert.Equal(4, first.GetComponent<VideoPlayer>().played.Count);
    }

    [Fact]
    public void TelephoneRingsFor15SecondsAndPlaysAVideoWithNoiseWhenOpenAndAnswered()
    {
        // The ringtone comes within 62 s with the calling material, and the screen turns off after
        // 15 s. The first InteractLeft opens the phone, so the Open bool is set; a use while open
        // but not ringing plays nothing. The second closes it, and the wait is for the next ring;
        // a use while ringing but closed also plays nothing. Opening it during that ring lets seed
        // 1 play TelClips[4] with five 15/0.8 noises 1.5 s apart.
        var phone = Hold<TelephoneBehaviour>(Assets.TelephoneItem);
        var screen = phone.transform.GetChild(0).GetChild(1).GetComponent<MeshRenderer>();
        var video = phone.GetComponent<VideoPlayer>();
        Assert.True(RunUntil(() => Heard(phone).Contains(Assets.RingtoneClip), 62f, 0.1f));
        Assert.Equal(Assets.CallingMat, screen.materials[1]);
        RunFor(15.1f, 0.1f);
        Assert.Equal(Assets.ScreenOffMat, screen.materials[1]);
        InteractLeft(Local);
        RunFor(0.8f);
        Assert.True(phone.GetComponentInChildren<Animator>().GetBool("Open"));
        Use(Local);
        Assert.Empty(video.played);
        InteractLeft(Local);
        Assert.True(RunUntil(() => Heard(phone).Count == 2, 180f, 0.1f));
        Use(Local);
        Assert.Empty(video.played);
        InteractLeft(Local);
        RunFor(0.6f);
        var t0 = Time.time;
        Random.InitState(1);
        Use(Local);
        Assert.Equal([Assets.TelClips[4]], video.played);
        Assert.Equal(Assets.TelMat, screen.materials[1]);
        // VideoClip.length is a double, hence the cast.
        RunFor((float)Assets.TelClips[4].length + 0.1f);
        Assert.Equal(Assets.ScreenOffMat, screen.materials[1]);
        AssertEvery(Noises(phone, t0, 15f, 0.8f), 5, 1.5f);
    }

    [Fact]
    public void LieDetectorJudgesTheLocalVoiceOnceQuietButNotAMutedOrWhisperingOne()
    {
        // After 1 s of speech at amplitude 0.5, nothing is judged in the first 0.48 s; the seed
        // set just before the next 0.06 s picks the verdict, with 2 giving Wrong and 1 Right.
        // Speaking while muted or at amplitude 0.05 adds no verdict, so only two clips are added
        // in all.
        var detector = Hold<LieDetectorBehaviour>(Assets.LieDetectorItem);
        var screen = detector.GetComponentInChildren<MeshRenderer>();
        RunFor(2f);
        var before = Heard(detector).Count;
        Speak(1f);
        RunFor(0.48f);
        Assert.Equal(before, Heard(detector).Count);
        Random.InitState(2);
        RunFor(0.06f);
        Assert.Equal(Assets.WrongClip, Heard(detector).Last());
        Assert.Equal(Assets.WrongMat, screen.materials[1]);
        RunFor(Assets.WrongClip.length + 0.4f);
        Assert.Equal(Assets.ScreenOffMat, screen.materials[1]);
        Speak(1f);
        RunFor(0.48f);
        Random.InitState(1);
        RunFor(0.06f);
        Assert.Equal(Assets.RightClip, Heard(detector).Last());
        Assert.Equal(Assets.RightMat, screen.materials[1]);
        RunFor(2f);
        StartOfRound.Instance.voiceChatModule.IsMuted = true;
        Speak(1f);
        RunFor(1f);
        StartOfRound.Instance.voiceChatModule.IsMuted = false;
        Speak(1f, 0.05f);
        RunFor(1f);
        Assert.Equal(before + 2, Heard(detector).Count);
    }

    [Fact]
    public void FlutePlaysOverAndOverWhileUsedAndStopsOnReleasePocketOrDrop()
    {
        // Use(Local, true) holds the use down. Seed 1 plays FluteClip after 0.6 s and again after
        // one clip length; letting go stops it within 1 s. Seed 9 plays BacteriaClip. Both
        // pocketing and dropping stop the sound and clear the use animation; dropping also clears
        // activatingItem.
        var flute = Hold<FluteBehaviour>(Assets.FluteItem);
        var audio = flute.GetComponent<AudioSource>();
        var slot = System.Array.IndexOf(Local.ItemSlots, flute);
        Random.InitState(1);
        Use(Local, true);
        Assert.True(Local.playerBodyAnimator.GetBool("useTZPItem"));
        RunFor(0.6f);
        Assert.Equal([Assets.FluteClip], Heard(flute));
        RunFor(Assets.FluteClip.length);
        Assert.Equal([Assets.FluteClip, Assets.FluteClip], Heard(flute));
        Use(Local, false);
        Assert.False(Local.playerBodyAnimator.GetBool("useTZPItem"));
        RunFor(1f);
        Assert.False(audio.isPlaying);

        Random.InitState(9);
        Use(Local, true);
        RunFor(0.6f);
        Assert.Equal(Assets.BacteriaClip, Heard(flute).Last());
        Pocket(Local);
        RunFor(1f);
        Assert.False(audio.isPlaying || Local.playerBodyAnimator.GetBool("useTZPItem"));
        SwitchSlot(Local, slot);
        Use(Local, true);
        RunFor(0.6f);
        Assert.True(audio.isPlaying);
        Drop(Local);
        RunFor(1f);
        Assert.False(audio.isPlaying || Local.playerBodyAnimator.GetBool("useTZPItem") || Local.activatingItem);
    }

    [Fact]
    public void MowerTogglesWithItsClipsThreeSecondsApartAndTurningFeedsFallValue()
    {
        // A use right after grabbing plays nothing and leaves the mower off, so turning 4 degrees
        // gives no fallValue. Once it is on, a turn from 4 to 8 degrees sets fallValue to 20.
        // Source 0 plays the start clip, then the loop; of the two later uses 1.5 s apart, only
        // one end clip plays, on source 1, and the loop stops with no further plays.
        var mower = Hold<MowerBehaviour>(Assets.MowerItem);
        var sources = mower.GetComponents<AudioSource>();
        Use(Local);
        RunFor(3.1f);
        Assert.Empty(Heard(mower));
        Local.transform.eulerAngles = new Vector3(0f, 4f, 0f);
        Step();
        Assert.Equal(0f, Local.fallValue);
        Use(Local);
        Step();
        Step();
        Local.transform.eulerAngles = new Vector3(0f, 8f, 0f);
        Step();
        Assert.Equal(20f, Local.fallValue, 3);
        RunFor(Assets.MowStartClip.length);
        Assert.Equal([Assets.MowStartClip, Assets.MowLoopClip], sources[0].played);
        Use(Local);
        RunFor(1.5f);
        Use(Local);
        Assert.Equal([Assets.MowEndClip], sources[1].played);
        RunFor(3f);
        Assert.False(sources[0].isPlaying);
        Assert.Equal(2, sources[0].played.Count);
    }

    [Fact]
    public void MowerBladeHurtsPlayersAndHitsEnemiesInReach()
    {
        // The blade is child 2. Player 1 stands 0.6 units on one side with 20 health and an enemy
        // with 3 health 0.9 units on the other. The first hit takes player 1 to 10, the next kills
        // him by Fan, and the enemy ends at 1.
        var mower = Hold<MowerBehaviour>(Assets.MowerItem);
        RunFor(3.1f);
        Use(Local);
        Drop(Local);
        Place(Local, new Vector3(-10f, 0f, -10f));
        RunFor(0.3f);
        var blade = mower.transform.GetChild(2).position;
        Place(P1, new Vector3(blade.x - 0.6f, 0f, blade.z));
        P1.health = 20;
        var enemy = Enemy(new Vector3(blade.x + 0.9f, 0f, blade.z), 3);
        Assert.True(RunUntil(() => P1.health < 20, 0.6f));
        Assert.Equal(10, P1.health);
        Assert.True(RunUntil(() => P1.isPlayerDead, 0.6f));
        Assert.Equal(CauseOfDeath.Fan, P1.causeOfDeath);
        Assert.Equal(1, enemy.enemyHP);
    }

    [Fact]
    public void AspiTogglesWithItsClipsAndPullsOtherPlayersWithinEightUnits()
    {
        // Start goes to source 0 and the loop to source 1. Once it is dropped, a player 4 units
        // from the child 2 point is pulled within 3.5 units in 0.5 s, while one at 8.5 units stays
        // put. Its holder is not pulled. The next use plays the end clip and the loop stops.
        var aspi = Hold<AspiBehaviour>(Assets.VacuumItem);
        var sources = aspi.GetComponents<AudioSource>();
        Use(Local);
        RunFor(Assets.VacuumStartClip.length);
        Assert.Equal([Assets.VacuumStartClip], sources[0].played);
        Assert.Equal([Assets.VacuumLoopClip], sources[1].played);
        Assert.True(sources[1].isPlaying);
        Drop(Local);
        RunFor(0.3f);
        var suck = aspi.transform.GetChild(2).position;
        Place(Local, suck + new Vector3(4f, 0f, 0f));
        RunFor(0.5f);
        Assert.InRange(Vector3.Distance(Local.transform.position, suck), 0f, 3.5f);
        Place(Local, suck + new Vector3(8.5f, 0f, 0f));
        RunFor(0.5f);
        Assert.Equal(8.5f, Vector3.Distance(Local.transform.position, suck), 3);

        Grab(Local, aspi);
        var holderAt = Local.transform.position;
        RunFor(3f);
        Assert.Equal(holderAt, Local.transform.position);
        Use(Local);
        Assert.Equal([Assets.VacuumStartClip, Assets.VacuumEndClip], sources[0].played);
        RunFor(0.3f);
        Assert.False(sources[1].isPlaying);
    }
}
