/*
 * Applies a timed stomach-ache effect to the owning, living player. The effect starts 1–10 seconds
 * after Start and lasts 25–60 seconds. During it the sprint meter drains, drunkenness inertia
 * rises, and a growl clip is requested through a server RPC every 1–5 seconds. When it ends, the
 * component requests an item spawn for the player, resets inertia, and marks itself finished.
 */
using LCGarriDor.Utils;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Components
{
    public class StomachacheComponent : MonoBehaviour
    {
        float playerPitch = 1f;
        GameNetcodeStuff.PlayerControllerB player;
        float startTime;
        float nextStomachGrowlTime;
        float endTime;
        bool finished;

        private void Start()
        {
            if (gameObject.GetComponent<GameNetcodeStuff.PlayerControllerB>() == null) return;
            player = gameObject.GetComponent<GameNetcodeStuff.PlayerControllerB>();
            // Example: Start at t=0 with a delay of 4 and a duration of 30 gives startTime 4 and
            // endTime 34.
            startTime = Time.time + UnityEngine.Random.Range(1f, 10f);
            // The growl timer counts from Start, so if it falls before startTime, the first growl
            // comes on the first frame of the effect.
            nextStomachGrowlTime = Time.time + UnityEngine.Random.Range(1f, 5f);
            endTime = startTime + UnityEngine.Random.Range(25f, 60f);
        }

        private void Update()
        {
            if (!(player != null && player.IsOwner) || player.isPlayerDead) return;

            if (finished || Time.time < startTime) {
                if (playerPitch >= 1.0) return;
                playerPitch += Time.deltaTime * 0.5f;
            } else {
                if (playerPitch > 0.5) playerPitch -= Time.deltaTime * 0.5f;
                // The sprint meter drains by 0.2 per second and never goes below 0.
                player.sprintMeter = Mathf.Max(0f, player.sprintMeter - 0.2f * Time.deltaTime);
                // Inertia rises by deltaTime / 1.75 × drunknessSpeed each frame and is kept
                // between 0.1 and 3.
                player.drunknessInertia = Mathf.Clamp(player.drunknessInertia + Time.deltaTime / 1.75f * player.drunknessSpeed, 0.1f, 3f);

                if (Time.time >= nextStomachGrowlTime)
                {
                    nextStomachGrowlTime = Time.time + UnityEngine.Random.Range(1f, 5f);
                    Networker.Instance.PlayStomachacheClipServerRpc((int) player.playerClientId);
                }

                if (Time.time >= endTime) {
                    // finished is set before the RPC, so the spawn request is sent only once.
                    finished = true;
                    Networker.Instance.SpawnKKItemServerRpc((int)player.playerClientId);
                    player.drunknessInertia = 0f;
                }
            }

            playerPitch = Mathf.Clamp(playerPitch, 0.5f, 1.0f);
        }
    }
}
