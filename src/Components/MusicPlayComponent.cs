/*
 * Plays an assigned clip once from a 3D AudioSource on the player and stops it when the round
 * conditions fail. SetMusic starts loading the clip, and IsAudioClipReady lets callers wait for
 * loading to finish. BeginPlay itself only checks for a null clip or sound that is already
 * playing. Update stops playback if the player dies or is no longer controlled, if the ship has
 * not landed, or if the ship phase is active.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace LCGarriDor.Components
{
    public class MusicPlayComponent : MonoBehaviour
    {
        AudioClip audioClip;
        AudioSource source;
        PlayerControllerB player;

        private void Start()
        {
            source = gameObject.AddComponent<AudioSource>();
            // The sound is fully 3D with linear rolloff, so it plays at full volume within 5 units
            // and fades to silence at 33.
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.dopplerLevel = 0.3f;
            source.spread = 45f;
            source.minDistance = 5f;
            source.maxDistance = 33f;
            source.volume = 0.3f;
            player = GetComponent<PlayerControllerB>();
        }

        /// <summary>
        /// The source is created in Start, so this call needs Start to have run first.
        /// </summary>
        public void SetVolume(float volume)
        {
            source.volume = volume;
        }

        private void Update()
        {
            if (!(player != null && !player.isPlayerDead && player.isPlayerControlled && StartOfRound.Instance.shipHasLanded) || StartOfRound.Instance.inShipPhase) {
                if (IsPlaying()) source.Stop();
            }
        }

        public void SetMusic(AudioClip clip) {
            audioClip = clip;
            audioClip.LoadAudioData();
        }

        public bool IsAudioClipReady() {
            return audioClip != null && audioClip.loadState == AudioDataLoadState.Loaded;
        }

        public void BeginPlay()
        {
            if (audioClip == null || IsPlaying()) return;
            // PlayOneShot together with the IsPlaying guard keeps two plays from overlapping.
            source.PlayOneShot(audioClip);
        }

        public bool IsPlaying()
        {
            return source != null && source.isPlaying;
        }
    }
}
