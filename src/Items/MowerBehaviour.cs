/*
 * A held item that the owner switches on and off, with the toggle sent through a server RPC to a
 * client RPC so every client flips its own running flag and plays either the start-and-loop sound
 * or the fade-out sound. While it runs, the owner's Update turns the holder's turning speed into
 * fall damage, asks the server for an audible noise every 1.5 seconds and, every half second, asks
 * the server to sphere-cast from the blade collider. Each live player in that cast takes 10 damage
 * on all clients through a client RPC, and each enemy collider hit gets one point of damage on the
 * server.
 */
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class MowerBehaviour : PhysicsProp
{
    /// <summary>
    /// Client ids already hit in the current check, cleared at the start of each check so a player
    /// with several colliders in the cast is damaged only once per check.
    /// </summary>
    private List<ulong> damagedPlayers = new();
    private AudioSource itemAudio = null!;
    private AudioSource stopAudio = null!;
    private BoxCollider bladeCollider = null!;
    /// <summary>
    /// Time of the last accepted toggle; because Start sets it to the spawn time, the first toggle
    /// is also refused for 3 seconds after spawn.
    /// </summary>
    private float mowerCooldown;
    private float lastSound;
    /// <summary>
    /// Whether the mower runs on this client; inverted by UseItemClientRpc and read by Update and
    /// the loop coroutine.
    /// </summary>
    private bool state;
    private float previousYAngle;
    /// <summary>
    /// Whether previousYAngle holds last frame's heading, so the first held frame records a heading
    /// instead of counting a turn from a stale angle.
    /// </summary>
    private bool wasHeld;
    private float lastHitCheck;
    private Coroutine? soundCoroutine;

    public override void Start()
    {
        base.Start();

        floorYRot = -1;

        itemAudio = gameObject.GetComponent<AudioSource>();
        // A second source for the end clip, so it can fade in while itemAudio fades out.
        stopAudio = gameObject.AddComponent<AudioSource>();
        stopAudio.spatialBlend = 1f;
        stopAudio.dopplerLevel = 0.3f;
        stopAudio.spread = 45f;
        stopAudio.rolloffMode = AudioRolloffMode.Linear;
        stopAudio.minDistance = 4.0f;
        stopAudio.maxDistance = 20.0f;

        mowerCooldown = Time.time;
        lastSound = Time.time;
        lastHitCheck = Time.time;
        // The blade is found as the third child by index, so reordering the prefab's children
        // breaks the hit check.
        bladeCollider = gameObject.transform.GetChild(2).gameObject.GetComponent<BoxCollider>();
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        // Presses within 3 seconds of the last toggle are dropped, e.g. after a toggle at 10.0 a
        // press at 12.5 does nothing.
        if (!IsOwner || !(Time.time - mowerCooldown > 3.0f)) return;

        mowerCooldown = Time.time;

        UseItemServerRpc();
    }

    public override void Update()
    {
        base.Update();

        // Other clients only play audio; turn damage, noise and hit checks run on the owner while
        // running.
        if (!IsOwner || !state) return;

        if (isHeld && playerHeldBy && playerHeldBy.IsOwner)
        {
            if (wasHeld)
            {
                // Turning speed becomes fall damage: a 4 degree turn in one frame adds 20, capped
                // at 50, and the total is held between -150 and 150. The turn is the shortest
                // angle between the headings, so crossing 0/360 counts as the small turn it is.
                var damage = Mathf.Clamp(
                    playerHeldBy.fallValueUncapped + Mathf.Clamp(
                        Mathf.Abs(
                            Mathf.DeltaAngle(previousYAngle, playerHeldBy.transform.eulerAngles.y)
                        ) * 5f,
                        0f, 50f
                    ),
                    -150f, 150f
                );

                playerHeldBy.fallValue = damage;

                // The uncapped value is reset here, so the next frame adds its turn to zero rather
                // than to a growing total.
                if (playerHeldBy.fallValue > 0) playerHeldBy.fallValueUncapped = 0;
            }
            else
            {
                wasHeld = true;
            }

            previousYAngle = playerHeldBy.transform.eulerAngles.y;
        }
        else
        {
            // Not held: the next held frame only records a heading.
            wasHeld = false;
        }

        if (Time.time - lastSound > 1.5f)
        {
            lastSound = Time.time;

            MakeSoundServerRpc();
        }

        // Placed after the noise step, so the half-second hit timer never blocks the 1.5-second
        // noise timer.
        if (Time.time - lastHitCheck < 0.5f) return;

        lastHitCheck = Time.time;

        CheckCollisionServerRpc();
    }

    private void StartMower()
    {
        // Stopping the previous coroutine keeps start and stop sounds from overlapping on quick
        // toggles.
        if (soundCoroutine != null) StopCoroutine(soundCoroutine);

        soundCoroutine = StartCoroutine(MowerSoundCoroutine());
    }

    private void StopMower()
    {
        if (soundCoroutine != null) StopCoroutine(soundCoroutine);

        soundCoroutine = StartCoroutine(StopMowerCoroutine());
    }

    private IEnumerator MowerSoundCoroutine()
    {
        // StartMower runs before state is set true; this yield lets state become true before the
        // loop checks it, otherwise the loop clip would never play.
        yield return null;

        itemAudio.volume = 1f;
        stopAudio.volume = 0f;

        itemAudio.Stop();
        stopAudio.Stop();

        itemAudio.PlayOneShot(Assets.MowStartClip);

        while (state)
        {
            // On the first pass the start clip is still playing, so the loop clip only begins once
            // it ends, then repeats whenever the previous one-shot finishes.
            if (!itemAudio.isPlaying) itemAudio.PlayOneShot(Assets.MowLoopClip);

            yield return new WaitUntil(() => !itemAudio.isPlaying);
        }
    }

    private IEnumerator StopMowerCoroutine()
    {
        var startTime = Time.time;

        stopAudio.volume = 0.5f;

        stopAudio.PlayOneShot(Assets.MowEndClip);

        while (Time.time - startTime < 0.25f)
        {
            // A 0.25-second crossfade: at 0.125 s delta is 0.5, itemAudio is at 0.5 and stopAudio
            // at 0.75.
            var delta = (Time.time - startTime) / 0.25f;

            itemAudio.volume = Mathf.Lerp(1f, 0f, delta);
            stopAudio.volume = Mathf.Lerp(0.5f, 1f, delta);

            yield return null;
        }

        itemAudio.Stop();

        // Volumes go back to 1 so the next start begins at full level.
        itemAudio.volume = 1f;
        stopAudio.volume = 1f;
    }

    [ServerRpc(RequireOwnership = false)]
    public void UseItemServerRpc()
    {
        var networkManager = NetworkManager;

        if (networkManager is null || !networkManager.IsListening) return;

        UseItemClientRpc();
    }


    [ClientRpc]
    public void UseItemClientRpc()
    {
        var networkManager = NetworkManager;

        if (networkManager is null || !networkManager.IsListening) return;

        // The RPC carries no value: each client inverts its own flag.
        if (!state)
        {
            StartMower();
            state = true;
        }
        else
        {
            StopMower();
            state = false;
        }
    }

    [ServerRpc]
    public void MakeSoundServerRpc()
    {
        var networkManager = NetworkManager;

        if (networkManager is null || !networkManager.IsListening) return;

        RoundManager.Instance.PlayAudibleNoise(
            transform.position,
            20f,
            0.7f
        );
    }

    [ServerRpc]
    public void CheckCollisionServerRpc()
    {
        var networkManager = NetworkManager;

        if (networkManager is null || !networkManager.IsListening) return;

        const int mask = 1084754248;

        // A sphere of radius 0.6 swept 1.5 units along the blade's up axis, filtered by the layer
        // mask.
        var hits = Physics.SphereCastAll(
            bladeCollider.transform.position + bladeCollider.center,
            0.6f,
            bladeCollider.transform.up,
            1.5f,
            mask
        );

        damagedPlayers.Clear();

        foreach (var hit in hits)
        {
            if (hit.transform)
            {
                var player = hit.transform.GetComponent<PlayerControllerB>();

                // Live, controlled players are damaged once per check and skip the enemy branch.
                if (player && player.isPlayerControlled && !player.isPlayerDead &&
                    !damagedPlayers.Contains(player.playerClientId))
                {
                    damagedPlayers.Add(player.playerClientId);
                    DamagePlayerClientRpc((int)player.playerClientId);
                    continue;
                }
            }

            if (!hit.collider) continue;

            var detect = hit.collider.GetComponent<EnemyAICollisionDetect>();

            if (!detect || !detect.mainScript) continue;

            var enemy = detect.mainScript;

            // One point of damage, credited to the holder when there is one.
            enemy.HitEnemyOnLocalClient(1, default,
                playerHeldBy || isHeld ? playerHeldBy : null);
        }
    }

    [ClientRpc]
    public void DamagePlayerClientRpc(int playerToDamage)
    {
        var networkManager = NetworkManager;

        if (networkManager is null || !networkManager.IsListening) return;

        // Every client applies 10 damage to the player at that index of allPlayerScripts; the
        // client id serves as the index.
        StartOfRound.Instance.allPlayerScripts[playerToDamage].DamagePlayer(10, true, true,
            CauseOfDeath.Fan);
    }
}
