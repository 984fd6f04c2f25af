/*
 * While the local player's LowQComponent reports low quality, every Terminal update points both
 * the HUD screen image and the gameplay camera at the component's low-quality render texture. If
 * the player, the component, the HUD or any texture is missing, that frame is skipped.
 */
using System;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using LCGarriDor.Components;
using UnityEngine.SceneManagement;
using DunGen;
using LCGarriDor.AssetLoader;
using LCGarriDor;
using System.Runtime.CompilerServices;
using LCGarriDor.Utils;
using Random = System.Random;

namespace LCGarriDor.Patchers
{
    [HarmonyPatch(typeof(Terminal))]
    public class TerminalPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        static void UpdatePatch(Terminal __instance)
        {
            PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
            if (player == null || player.GetComponent<LowQComponent>() == null) return;
            LowQComponent lowqcomp = player.GetComponent<LowQComponent>();
            
            if (lowqcomp.lowQTexture == null || !lowqcomp.IsLowQ() || HUDManager.Instance == null || HUDManager.Instance.playerScreenTexture == null || HUDManager.Instance.playerScreenTexture.texture == null || player.gameplayCamera == null || player.gameplayCamera.targetTexture == null) return;

            // Both are set on every update, so other code that restores them is overridden on the
            // next frame.
            HUDManager.Instance.playerScreenTexture.texture = lowqcomp.lowQTexture;
            player.gameplayCamera.targetTexture = lowqcomp.lowQTexture;
        }
    }
}
