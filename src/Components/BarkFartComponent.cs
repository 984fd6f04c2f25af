/*
 * Runs on a player object and, while active, asks the server at random intervals to play a bark
 * followed shortly by a fart for that player. Update drops IsActive whenever the player is dead or
 * uncontrolled, the ship has not landed or is in ship phase, or this instance is not both host and
 * server, and only Enable sets it back. TemporarySpam queues several bark-fart pairs at once
 * through the same coroutine.
 */
using LCGarriDor.Utils;
using System.Collections;
using UnityEngine;

namespace LCGarriDor.Components;

public class BarkFartComponent : MonoBehaviour {
    public bool IsActive { get; private set; }

    private float lastPlay = 0f;
    private float nextPlayIn = 0f;

    private AudioSource source;
    private GameNetcodeStuff.PlayerControllerB player;

    private void Start() {
        this.source = gameObject.AddComponent<AudioSource>();
        source.spatialBlend = 1f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.dopplerLevel = 0.3f;
        source.spread = 45;
        source.minDistance = 5;
        source.maxDistance = 33;

        this.player = GetComponent<GameNetcodeStuff.PlayerControllerB>();

        IsActive = true;
    }

    private void Update() {
        // Check if the player is alive and on the ship
        if(player == null || player.isPlayerDead || !player.isPlayerControlled || !StartOfRound.Instance.shipHasLanded || StartOfRound.Instance.inShipPhase || !StartOfRound.Instance.IsHost || !StartOfRound.Instance.IsServer) {
            IsActive = false;
        }

        if(!IsActive) return;

        // Both fields start at zero, so the first active frame plays at once; after that each play
        // waits a fresh 2 to 180 seconds.
        if(Time.realtimeSinceStartup - lastPlay <= nextPlayIn) return;

        lastPlay = Time.realtimeSinceStartup;
        nextPlayIn = Random.Range(2f, 180f);

        StartCoroutine(PlaySoundCoroutine(Random.Range(0.5f, 1f)));

        ModBase.Instance.logger.LogDebug($"BarkFartComponent - Next sound in {nextPlayIn} seconds");
    }

    public void Disable() {
        IsActive = false;
    }

    public void Enable() {
        IsActive = true;
    }

    public void TemporarySpam() {
        // The upper bound is rolled again on every loop check, and a delay of i times 1 to 1.5 s
        // staggers the pairs: i = 0 plays now, i = 2 after 2 to 3 s.
        for(int i = 0; i < Random.Range(3, 8); i++) {
            StartCoroutine(PlaySoundCoroutine(i * Random.Range(1f, 1.5f)));
        }
    }

    private IEnumerator PlaySoundCoroutine(float additionalWaitTime = 0f) {
        yield return new WaitForSeconds(additionalWaitTime);
        Bark();

        yield return new WaitForSeconds(Random.Range(0.25f, 0.6f));
        Fart();
    }

    public void Bark() {
        Networker.Instance.BarkFartServerRpc(true, (int)player.playerClientId);
    }

    public void Fart() {
        Networker.Instance.BarkFartServerRpc(false, (int)player.playerClientId);
    }
}
