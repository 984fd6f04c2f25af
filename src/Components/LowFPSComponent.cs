/*
 * Lowers the local player's frame rate to targetFPS by turning vsync off and setting
 * Application.targetFrameRate. Start saves the original values, but only for a live, controlled
 * local player. SetActive(false) or Disable restores them, and Update calls Disable by itself as
 * soon as the player stops meeting those conditions.
 */
using UnityEngine;

namespace LCGarriDor.Components
{
    public class LowFPSComponent : MonoBehaviour
    {
        private GameNetcodeStuff.PlayerControllerB targetPlayer;
        public int targetFPS = 10;
        private int originalFPS;
        private int originalVSync;

        /// <summary>
        /// Only SetActive and Disable change this flag, so it reflects whether the lowered rate is
        /// currently applied.
        /// </summary>
        public bool IsActive { get; private set; } = false;

        private void Start()
        {
            if (GetComponent<GameNetcodeStuff.PlayerControllerB>() == null) return;
            targetPlayer = GetComponent<GameNetcodeStuff.PlayerControllerB>();
            if (targetPlayer == GameNetworkManager.Instance.localPlayerController && !targetPlayer.isPlayerDead && targetPlayer.isPlayerControlled) {
                originalFPS = Application.targetFrameRate;
                originalVSync = QualitySettings.vSyncCount;
            }
        }

        private bool IsStateCorrect()
        {
            return targetPlayer != null && targetPlayer == GameNetworkManager.Instance.localPlayerController && !targetPlayer.isPlayerDead && targetPlayer.isPlayerControlled;
        }

        private void Update()
        {
            // Example: if the local player dies while the cap is active, IsStateCorrect turns
            // false and IsActive is true, so the saved settings come back on that frame.
            if (IsStateCorrect() || !IsActive) return;

            if (IsActive) Disable();
        }

        public void SetActive(bool active)
        {
            // SetActive does nothing for a player that is not the live, controlled local one, so
            // IsActive stays unchanged.
            if (!IsStateCorrect()) return;

            if (active)
            {
                // Unity ignores targetFrameRate while vSyncCount is non-zero, so vsync has to be
                // turned off first.
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = targetFPS;
            }
            else {
                QualitySettings.vSyncCount = originalVSync;
                Application.targetFrameRate = originalFPS;
            }

            IsActive = active;
        }

        private void Disable()
        {
            QualitySettings.vSyncCount = originalVSync;
            Application.targetFrameRate = originalFPS;
            IsActive = false;
        }
    }
}
