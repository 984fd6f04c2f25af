/*
 * Switches the local player's view between its normal render target and a 215×130 RenderTexture to
 * lower the rendered resolution. Start saves the default texture and creates the small one, but
 * only for a live, controlled local player. Downgrade and Upgrade depend on Start having done
 * that. OnDisable frees the small texture's GPU memory, and OnDestroy also destroys the texture
 * object.
 */
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.UI;

namespace LCGarriDor.Components
{
    public class LowQComponent : MonoBehaviour
    {
        private PlayerControllerB player;
        public RenderTexture lowQTexture { get; private set; }
        public RenderTexture defaultTexture { get; private set; }
        private bool isLowQ = false;
        readonly int lowQWidth = 215;
        readonly int lowQHeight = 130;

        private void Start()
        {
            if (GetComponent<PlayerControllerB>() == null) return;
            player = GetComponent<PlayerControllerB>();
            if (player == GameNetworkManager.Instance.localPlayerController && !player.isPlayerDead && player.isPlayerControlled) {
                defaultTexture = player.gameplayCamera.targetTexture;
                // The small texture copies the default texture's depth-buffer bits so the camera
                // renders with the same depth setup.
                lowQTexture = new RenderTexture(lowQWidth, lowQHeight, defaultTexture.depth);
            }
        }

        public void DowngradeQuality() {
            player.gameplayCamera.targetTexture = lowQTexture;
            // The camera and the HUD screen image change together, because the screen shows
            // whatever texture the camera renders into.
            HUDManager.Instance.playerScreenTexture.texture = lowQTexture;
            isLowQ = true;
        }

        public void UpgradeQuality() {
            player.gameplayCamera.targetTexture = defaultTexture;
            HUDManager.Instance.playerScreenTexture.texture = defaultTexture;
            isLowQ = false;
        }

        public bool IsLowQ() => isLowQ;

        private void OnDestroy()
        {
            if (lowQTexture == null) return;
            lowQTexture.Release();
            Destroy(lowQTexture);
        }

        private void OnDisable()
        {
            if (lowQTexture == null) return;
            // Release frees the GPU memory but keeps the RenderTexture object, and Unity recreates
            // it the next time it is rendered to.
            lowQTexture.Release();
        }
    }
}
