/*
 * Turns a held noisemaker into a vacuum that pulls nearby players toward it. The owner's press
 * goes through a server RPC that flips the server's on state and broadcasts it. Each client then
 * runs a start or stop coroutine that sets isOn and crossfades the one-shot and looped audio.
 * While isOn is set, Update on each client pushes only its own local player, never the holder.
 */
using System.Collections;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class AspiBehaviour : NoisemakerProp
{
    AudioSource itemAudio;
    AudioSource loopSource;
    Transform suckPoint;
    
    readonly float suckForce = 6f;
    readonly float suckRange = 8f;

    bool isOn = false;
    float lastUse = 0f;
    
    public override void Start()
    {
        base.Start();
        itemAudio = gameObject.GetComponent<AudioSource>();
        loopSource = gameObject.AddComponent<AudioSource>();
        loopSource.volume = 1f;
        loopSource.spatialBlend = 1f;
        loopSource.dopplerLevel = 0.45f;
        loopSource.spread = 45f;
        loopSource.rolloffMode = AudioRolloffMode.Linear;
        loopSource.minDistance = 3f;
        loopSource.maxDistance = 60f;
        loopSource.loop = true;
        loopSource.clip = Assets.VacuumLoopClip;

        // The third child transform is where the pull aims, so the prefab needs at least three
        // children.
        suckPoint = gameObject.transform.GetChild(2);
    }
    
    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        // Only the owner's button press counts, and only once five seconds have passed since its
        // last accepted press.
        if (!IsOwner || !buttonDown || Time.time - lastUse < 5) return;
        lastUse = Time.time;
        UseItemServerRpc();
    }

    public override void Update()
    {
        base.Update();
        // Keeps the base cooldown at 10 during the five-second window and at 0 after it.
        useCooldown = Time.time - lastUse >= 5 ? 0 : 10;
        if (!isOn) return;
        PlayerControllerB localPlayer = GameNetworkManager.Instance.localPlayerController;
        if (!localPlayer || !localPlayer.isPlayerControlled || localPlayer.isPlayerDead ||
            (playerHeldBy && localPlayer.playerClientId == playerHeldBy.playerClientId)) return;
        
        float distance = Vector3.Distance(localPlayer.transform.position, suckPoint.position);
        if (distance > suckRange) return;

        Vector3 direction = suckPoint.position - localPlayer.transform.position;
        // The pull falls off linearly from full strength at the point to zero at the range edge;
        // for example, 4 units away gives 6 × (1 − 4/8) = 3.
        Vector3 force = direction.normalized * (suckForce * (1f - distance / suckRange));
        localPlayer.externalForces += force;
    }

    private IEnumerator StartVacuumCoroutine()
    {
        if (isOn) yield break;
        isOn = true;
        itemAudio.PlayOneShot(Assets.VacuumStartClip);
        // isOn is already set, so the pull works during the start clip; the loop begins 0.2 s
        // before that clip ends and fades in over those 0.2 s.
        yield return new WaitForSeconds(Assets.VacuumStartClip.length - 0.2f);
        loopSource.Play();
        loopSource.volume = 0f;
        float deltaTime = 0;
        while (deltaTime < 0.2)
        {
            loopSource.volume = deltaTime / 0.2f;
            deltaTime += Time.deltaTime;
            yield return null;
        }
        loopSource.volume = 1f;
    }

    private IEnumerator StopVacuumCoroutine()
    {
        if (!isOn) yield break;
        isOn = false;
        itemAudio.volume = 0.5f;
        itemAudio.PlayOneShot(Assets.VacuumEndClip);
        loopSource.volume = 1f;
        float deltaTime = 0;
        while (deltaTime < 0.25)
        {
            loopSource.volume = 1 - deltaTime / 0.25f;
            // Over 0.25 s the loop fades to silence while the one-shot source ramps from half to
            // full volume; at 0.125 s they are at 0.5 and 0.75.
            itemAudio.volume = Mathf.Lerp(0.5f, 1f, deltaTime / 0.25f);
            deltaTime += Time.deltaTime;
            yield return null;
        }
        loopSource.Stop();
        loopSource.volume = 1f;
        itemAudio.volume = 1f;
    }

    [ServerRpc(RequireOwnership = false)]
    void UseItemServerRpc()
    {
        SetStateClientRpc(!isOn);
    }
    
    [ClientRpc]
    void SetStateClientRpc(bool state)
    {
        StartCoroutine(state ? StartVacuumCoroutine() : StopVacuumCoroutine());
    }
}
