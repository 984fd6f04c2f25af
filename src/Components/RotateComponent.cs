/*
 * Makes the local player's body and camera spin briefly at random intervals after StartRotating
 * allows it. On a landed ship, Update waits a random 2–10 seconds and then sends the player id and
 * a random clip index to a server RPC. It then starts RotateCoroutine, which turns the view over
 * 0.4 seconds and then turns it back by the same amount. Leaving the landed state or losing a
 * valid player clears canRotate, so StartRotating must be called again afterwards.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Components
{
    public class RotateComponent : MonoBehaviour
    {
        /// <summary>
        /// Each frame adds 300 × (deltaTime / 0.4) degrees; at 60 fps that is about 12.5 degrees
        /// per frame, reaching about 300 degrees in total after roughly 24 frames.
        /// </summary>
        private const float OneRotationTime = 0.4f;
        private const double OneRotationSpeed = 300d;

        AudioSource audioSource;
        PlayerControllerB player;
        bool isRotating = false;
        internal bool canRotate = false;
        float nextRotationTime = 0f;

        private void Start()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.name = "RotateAudioSource";
            audioSource.loop = false;
            audioSource.volume = 0.7f;
            audioSource.spatialBlend = 1f;
            audioSource.dopplerLevel = 0.45f;
            audioSource.spread = 40;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.minDistance = 3f;
            audioSource.maxDistance = 35f;
            player = GetComponent<PlayerControllerB>();
            // The first spin cannot happen until 2–10 seconds after Start.
            nextRotationTime = Time.time + UnityEngine.Random.Range(2f, 10f);
        }

        private bool IsPlayerValid()
        {
            return player != null && player.isPlayerControlled && !player.isPlayerDead && player == GameNetworkManager.Instance.localPlayerController;
        }

        private void Update()
        {
            if (StartOfRound.Instance.inShipPhase || !StartOfRound.Instance.shipHasLanded || !IsPlayerValid())
            {
                if (canRotate) StopRotating();
                return;
            }

            // Only the owner triggers spins, and isRotating keeps a new spin from starting while
            // one is running.
            if (!canRotate || isRotating || !player.IsOwner || Time.time < nextRotationTime) return;
            nextRotationTime = Time.time + UnityEngine.Random.Range(2f, 10f);
            // Random.Range on ints excludes the upper bound, so the index is always within
            // RotateClips.
            Networker.Instance.PlayRotateClipServerRpc((int)player.playerClientId, UnityEngine.Random.Range(0, Assets.RotateClips.Count));
            StartCoroutine(RotateCoroutine());
        }

        public void StartRotating() {
            if (!IsPlayerValid()) return;
            canRotate = true;
        }

        public void StopRotating()
        {
            if (isRotating) {
                StopCoroutine(RotateCoroutine());
                isRotating = false;
            }
            canRotate = false;
        }

        /// <summary>
        /// clipId must be a valid index into RotateClips.
        /// </summary>
        public void PlayClip(int clipId) => audioSource.PlayOneShot(Assets.RotateClips[clipId]);

        private IEnumerator RotateCoroutine()
        {
            // During a special interact animation the spin is skipped, and the next attempt waits
            // for the timer already set in Update.
            if (!IsPlayerValid() || player.inSpecialInteractAnimation) yield break;
            isRotating = true;
            float elapsed = 0f;
            float totalAddedRotation = 0f;

            while (elapsed < OneRotationTime) {
                AddRotationToPlayer(new Vector3(0f, (float)(OneRotationSpeed * (Time.deltaTime / OneRotationTime)), 0f));
                // The exact total is kept because the last frame can go past 300 degrees, and the
                // reverse turn below must cancel all of it.
                totalAddedRotation += (float)(OneRotationSpeed * (Time.deltaTime / OneRotationTime));
                elapsed += Time.deltaTime;
                yield return null;
            }

            AddRotationToPlayer(new Vector3(0f, -totalAddedRotation, 0f));

            isRotating = false;
        }

        private void AddRotationToPlayer(Vector3 rotation)
        {
            // While jetpack controls are active, the rotation goes to the jetpack turn compass
            // instead of the player body.
            if (player.jetpackControls) player.jetpackTurnCompass.Rotate(rotation, Space.Self);
            else player.thisPlayerBody.Rotate(rotation, Space.Self);
            player.gameplayCamera.transform.localEulerAngles += rotation;
        }
    }
}
