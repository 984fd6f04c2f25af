/*
 * Plays soundboard clips at points around players; the host or server picks them and every
 * instance plays them in order. On the host or server, Update rolls for a play at most once every
 * 0.2 seconds. A play picks a random clip and an AI node within 25 units of a random player and
 * sends both to a server RPC. Clients receive entries through QueueSoundboardOnClient, which
 * starts loading the clip and queues it. Update plays the front of the queue once its clip has
 * loaded. Entering the ship phase destroys the whole GameObject.
 */
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
namespace LCGarriDor.Components
{
    public class SoundboardOnMapComponent : MonoBehaviour
    {
        private float lastPlayTry = 0f;
        private Queue<(AudioClip, Vector3)> audioQueue = new Queue<(AudioClip, Vector3)>();
        void Update()
        {
            if (enabled && StartOfRound.Instance.inShipPhase) {
                Destroy(gameObject);
                enabled = false;
                return;
            }

            if (audioQueue.Count > 0)
            {
                var (clip, position) = audioQueue.Peek();

                // Only the front entry is checked, so a clip still loading holds back clips queued
                // after it even if they have loaded, which keeps the playing order.
                while (clip.loadState == AudioDataLoadState.Loaded)
                {
                    audioQueue.Dequeue();
                    // PlayClipAtPoint creates a temporary source at the position with a volume of
                    // 2.
                    AudioSource.PlayClipAtPoint(clip, position, 2f);

                    if (audioQueue.Count == 0)
                    {
                        break;
                    }

                    (clip, position) = audioQueue.Peek();
                }
            }

            if ((NetworkManager.Singleton.IsHost || NetworkManager.Singleton.IsServer) && (Assets.Soundboards.Count != 0 && (Time.time - lastPlayTry) > 0.2f)) {
                // Range(0, 10) returns 0–9, and 6 of those values pass this test, giving about a
                // 60% chance each time.
                if (UnityEngine.Random.Range(0, 10) <= 5)
                {
                    PlaySoundboardRandomly();
                    lastPlayTry = Time.time;
                }
            }
        }

        private static int GetRandomClip()
        {
            return UnityEngine.Random.Range(0, Assets.Soundboards.Count);
        }

        private void PlaySoundboardRandomly()
        {
            Transform playerAINode = Miscs.GetRandomAINodeAroundPlayer(Miscs.GetRandomPlayer(), 25f);
            // When no node is found nothing is sent, but the caller still records the attempt
            // time.
            if (playerAINode == null) return;
            Vector3 nodePos = playerAINode.position;
            Networker.Instance.QueueSoundboardServerRpc(GetRandomClip(), nodePos);
        }

        public void QueueSoundboardOnClient(int soundboard, Vector3 pos)
        {
            // Out-of-range indexes are ignored before the list is read.
            if (soundboard < 0 || soundboard >= Assets.Soundboards.Count) return;
            AudioClip clip = Assets.Soundboards[soundboard];
            if (clip == null) return;
            clip.LoadAudioData();
            audioQueue.Enqueue((clip, pos));
        }
    }
}
