/*
 * A holdable phone that rings on its own and plays a random video clip when answered while open.
 * The owner's client sends ServerRpcs; the server picks the random clip index or ring delay and
 * forwards it in a ClientRpc, so every client runs the same coroutine. The flags opened, isRinging
 * and playingClip gate each step: a clip starts only while the phone is opened and ringing, and
 * during a clip the owner emits a noise every 1.5 seconds instead of checking for the next ring.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Video;

namespace LCGarriDor.Items;

public class TelephoneBehaviour : GrabbableObject {
    private static readonly int Open = Animator.StringToHash("Open");

    private VideoPlayer player;
    private AudioSource audioSource;
    private Animator animator;
    private Material offMaterial;
    private Material onMaterial;
    private MeshRenderer renderer;
    private bool playingClip;

    private float lastUse;
    private bool opened;
    private float lastOpenClose;

    private bool isRinging;
    private float lastRing;
    private float startRing;

    private float lastEmit;

    public override void Start() {
        base.Start();

        offMaterial = Assets.ScreenOffMat;
        onMaterial = Assets.TelMat;

        // Fixed child path; material slot 1 of this renderer is the screen that SetOn and
        // SetRinging swap, so the mesh needs at least two materials.
        renderer = gameObject.transform.GetChild(0).GetChild(1).gameObject.GetComponent<MeshRenderer>();
        player = gameObject.GetComponent<VideoPlayer>();
        audioSource = gameObject.GetComponent<AudioSource>();

        player.SetTargetAudioSource(0, audioSource);

        lastUse = Time.time;

        this.animator = gameObject.GetComponentInChildren<Animator>();

        // Starting the ring timer here delays the first ring by more than 60 seconds.
        lastRing = Time.time;
    }

    public override void ItemActivate(bool used, bool buttonDown = true) {
        base.ItemActivate(used, buttonDown);

        if (!IsOwner || !buttonDown) return; // Only allow the owner to play the clip and if the phone is opened
        if (!opened) return;
        if (playingClip) return; // Don't allow clip spam
        if (!isRinging) return; // Only allow playing when its ringing
        if(Time.time - lastUse < 1.5) return; // It fires the item activation multiple times, so we need a cooldown

        lastUse = Time.time;

        PlayClipServerRpc();
    }

    public override void Update() {
        base.Update();

        if (IsOwner) {
            if (playingClip) {
                if (Time.time - lastEmit > 1.5) {
                    MakeNoiseServerRpc();

                    lastEmit = Time.time;
                }
                return;
            } else {
                if (!isRinging && Time.time - lastRing > 60) {
                    ModBase.Instance.logger.LogDebug("Lingin");
                    RingServerRpc();
                }
            }
        }

        // Runs on every client, so each one ends its own ringing 15 seconds after RingClientRpc
        // and resets the screen.
        if (isRinging && Time.time - startRing > 15) {
            SetRinging(false);
            isRinging = false;
        }
    }

    public override void EquipItem() {
        base.EquipItem();

        playerHeldBy.equippedUsableItemQE = true;
    }

    public override void PocketItem() {
        base.PocketItem();

        if (playerHeldBy == null) return;
        playerHeldBy.equippedUsableItemQE = false;
    }

    public override void DiscardItem() {
        base.DiscardItem();

        if (playerHeldBy == null) return;
        playerHeldBy.equippedUsableItemQE = false;
    }

    void SetOn(bool on) {
        Material[] materials = renderer.materials;
        materials[1] = on ? onMaterial : offMaterial;
        renderer.materials = materials;
    }

    void SetRinging(bool ringing) {
        Material[] materials = renderer.materials;
        materials[1] = ringing ? Assets.CallingMat : Assets.ScreenOffMat;
        renderer.materials = materials;
    }

    IEnumerator PlayClipCoroutine(int clipIndex) {
        if (player.isPlaying) yield break;

        isRinging = false;

        // Cuts the ringtone, which shares this AudioSource with the video's audio track.
        audioSource.Stop();
        playingClip = true;
        SetOn(true);

        var clip = Assets.TelClips[clipIndex];
        player.clip = clip;

        player.Play();

        // playingClip stays true for the whole clip, which blocks ItemActivate and the owner's
        // ring check.
        yield return new WaitForSeconds((float)clip.length);

        player.Stop();
        SetOn(false);

        playingClip = false;
    }

    public override void ItemInteractLeftRight(bool right) {
        base.ItemInteractLeftRight(right);

        if (!IsOwner) return;
        if (right) return;
        // opened only flips 0.5 s after the animation starts, so this 0.7 s cooldown lets it
        // settle before !opened is read again.
        if (Time.time - lastOpenClose < 0.7f) return;

        lastOpenClose = Time.time;

        OpenCloseServerRpc(!opened);
    }

    IEnumerator OpenCloseCoroutine(bool open) {
        if (playingClip && !open) {
            player.Stop();
            SetOn(false);
        }

        animator.SetBool(Open, open);

        yield return new WaitForSeconds(0.5f);

        // Set after the animation, so ItemActivate rejects use while the phone is still opening.
        this.opened= open;
    }

    [ServerRpc(RequireOwnership = false)]
    void OpenCloseServerRpc(bool open) {
        OpenCloseClientRpc(open);
    }

    [ClientRpc]
    void OpenCloseClientRpc(bool open) {
        StartCoroutine(OpenCloseCoroutine(open));
    }

    [ServerRpc(RequireOwnership = false)]
    void PlayClipServerRpc() {
        // Chosen on the server so all clients play the same clip; the int upper bound is
        // exclusive.
        PlayClipClientRpc(Random.Range(0, Assets.TelClips.Count));
    }

    [ClientRpc]
    void PlayClipClientRpc(int clipIndex) {
        StartCoroutine(PlayClipCoroutine(clipIndex));
    }

    [ServerRpc(RequireOwnership = false)]
    void MakeNoiseServerRpc() {
        MakeNoiseClientRpc();
    }

    [ClientRpc]
    void MakeNoiseClientRpc() {
        RoundManager.Instance.PlayAudibleNoise(gameObject.transform.position, 15, 0.8f);
    }

    [ServerRpc(RequireOwnership = false)]
    void RingServerRpc() {
        // Checked on the server and again on each client so a second request during a ring is
        // dropped.
        if(isRinging) return;

        RingClientRpc(Random.Range(0, 120));
    }

    [ClientRpc]
    void RingClientRpc(int rng) {
        if(isRinging) return;

        audioSource.PlayOneShot(Assets.RingtoneClip);

        SetRinging(true);
        this.isRinging = true;
        this.startRing = Time.time;

        // Pushing lastRing ahead by rng adds 0 to 119 s to the 60 s wait: ringing at t = 100 with
        // rng = 30 makes the owner ask again once Time.time exceeds 190.
        this.lastRing = Time.time + rng;
    }
}
