/*
 * Loops a chosen music clip from a 3D source and, while the clip plays on a landed ship, makes the
 * game register a noise at this object. PlayMusic picks the clip by index, and Update stops it
 * during the ship phase or before landing. While music is playing, Update calls PlayAudibleNoise
 * with a range of 15 and loudness 0.5, with more than 2 seconds between calls.
 */
using LCGarriDor.AssetLoader;
using UnityEngine;

namespace LCGarriDor.Components
{
    public class SpectrumComponent : MonoBehaviour
    {
        AudioSource audioSource;
        private float lastNoise;

        private void Start() {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.name = "SpectrumAudioSource";
            audioSource.loop = true;
            audioSource.volume = 0.7f;
            audioSource.spatialBlend = 1f;
            audioSource.dopplerLevel = 0.45f;
            audioSource.spread = 40;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.minDistance = 3f;
            audioSource.maxDistance = 35f;
        }

        public void PlayMusic(int clip) {
            // clip must be a valid index into SpectrumMusics.
            audioSource.clip = Assets.SpectrumMusics[clip];
            audioSource.Play();
        }

        public bool IsPlaying()
        {
            return audioSource != null && audioSource.isPlaying;
        }

        public void StopMusic() => audioSource.Stop();

        private void Update()
        {
            if (StartOfRound.Instance.inShipPhase || !StartOfRound.Instance.shipHasLanded) {
                if (!audioSource.isPlaying) return;
                audioSource.Stop();
                return;
            }

            // With lastNoise starting at 0, the first noise can fire as soon as more than 2
            // seconds of game time have passed.
            if ((Time.time - lastNoise) <= 2f || !audioSource.isPlaying) return;
            RoundManager.Instance.PlayAudibleNoise(gameObject.transform.position, 15f, 0.5f, 0, noiseIsInsideClosedShip: false);
            lastNoise = Time.time;
        }
    }
}
