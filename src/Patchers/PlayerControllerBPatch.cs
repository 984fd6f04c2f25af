/*
 * Applies per-player effects kept in static dictionaries keyed by playerClientId; other code fills
 * the dictionaries and these patches read them. Update records whether the player is idle enough
 * to emote, applies one pending camera tilt and a timed speed boost. The prefixes spend shield
 * charges to cancel death or damage, and the KillPlayer postfix clears effects on death and, for
 * blasts near a recent stun grenade, asks the server to play a sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using LCGarriDor.Utils;
using Unity.Netcode;
using UnityEngine;
using static BepInEx.Bootstrap.Chainloader;

namespace LCGarriDor.Patchers
{
    [HarmonyPatch(typeof(PlayerControllerB))]
    public class PlayerControllerBPatch
    {
        /// <summary>
        /// Time.time at which each player's speed boost started.
        /// </summary>
        public static readonly Dictionary<ulong, float> SausageDict = [];
        public static readonly Dictionary<ulong, float> CamUpDict = [];
        /// <summary>
        /// Remaining shield charges per player; an entry at 0 no longer blocks anything.
        /// </summary>
        public static readonly Dictionary<ulong, int> ShieldDict = [];
        public static readonly Dictionary<ulong, bool> ConditionForEmoteDict = [];

        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        internal static void ModifySpeed(PlayerControllerB __instance, ref float ___cameraUp, ref bool ___isJumping, ref bool ___isWalking)
        {
            // The flag is rewritten every frame, so it reflects only the current frame's state.
            if (!__instance.inSpecialInteractAnimation
                && !__instance.isPlayerDead 

                && !___isJumping
                && !___isWalking
                && !__instance.isCrouching
                && !__instance.isClimbingLadder
                && !__instance.isGrabbingObjectAnimation
                && !__instance.inTerminalMenu
                && !__instance.isTypingChat)
            ConditionForEmoteDict[__instance.playerClientId] = true;
        else
           ConditionForEmoteDict[__instance.playerClientId] = false;

        if (CamUpDict.ContainsKey(__instance.playerClientId))
        {
            float value = CamUpDict[__instance.playerClientId];
            // Offsets of magnitude 0.1 or less stay in the dictionary unapplied; larger ones are
            // added to cameraUp once and then removed.
            if (Mathf.Abs(value) > 0.1f)
            {
                ___cameraUp += value;
                CamUpDict.Remove(__instance.playerClientId);
            }
        }

        if (SausageDict.TryGetValue(__instance.playerClientId, out var time))
        {
            // The boost lasts 40 seconds: started at 100, speed is 6.3 through 139.9 and is set to
            // 4.6 at 140, when the entry is dropped.
            if (Time.time - time >= 40)
            {
                SausageDict.Remove(__instance.playerClientId);
                __instance.movementSpeed = 4.6f;
            }
            else
            {
                __instance.movementSpeed = 6.3f;
            }
            }
        }

        [HarmonyPatch("KillPlayer")]
        [HarmonyPrefix]
        static bool KillPlayerPrePatch(PlayerControllerB __instance, CauseOfDeath causeOfDeath)
        {
            // Only the owning client spends charges, and deaths by gravity or by being abandoned
            // still go through.
            if (__instance.IsOwner
                && ShieldDict.ContainsKey(__instance.playerClientId)
                && causeOfDeath != CauseOfDeath.Gravity
                && causeOfDeath != CauseOfDeath.Abandoned)
            {
                int value = ShieldDict[__instance.playerClientId];

                // With 2 charges a lethal hit leaves 1, and returning false skips the original
                // KillPlayer; at 0 the player dies normally.
                if (value > 0)
                {

                    ShieldDict[__instance.playerClientId] = value - 1;
                    if (__instance == GameNetworkManager.Instance.localPlayerController)
                    {
                        HUDManager.Instance.DisplayTip("Shield", "Votre s'est rompu, il vous en reste " + ShieldDict[__instance.playerClientId].ToString(), false, false, "LC_Tip1");
                        ModBase.Instance.logger.LogDebug("Death reason : "+causeOfDeath.ToString());
                    }
                    Networker.Instance.UseShieldServerRpc((int)__instance.playerClientId);
                    return false;
                }
            }
            return true;
        }

        [HarmonyPatch("DamagePlayer")]
        [HarmonyPrefix]
        static bool DamagePlayerPrePatch(PlayerControllerB __instance)
        {
            // Any damage consumes a charge the same way, whatever its amount or cause.
            if (__instance.IsOwner
                && ShieldDict.ContainsKey(__instance.playerClientId)
                )
            {
                int value = ShieldDict[__instance.playerClientId];

                if (value > 0)
                {

                    ShieldDict[__instance.playerClientId] = value - 1;
                    if (__instance != GameNetworkManager.Instance.localPlayerController) return false;
                        HUDManager.Instance.DisplayTip("Shield", "Votre s'est rompu, il vous en reste " + ShieldDict[__instance.playerClientId].ToString(), false, false, "LC_Tip1");
                    
                    Networker.Instance.UseShieldServerRpc((int)__instance.playerClientId);
                    return false;
                }
            }
            return true;
        }

        [HarmonyPatch("KillPlayer")]
        [HarmonyPostfix]
        static void KillPlayerPatch(PlayerControllerB __instance, CauseOfDeath causeOfDeath)
        {
            // Runs after the original method, so isPlayerDead shows whether the death actually
            // happened.
            if (!__instance.IsOwner || !__instance.isPlayerDead || !__instance.AllowPlayerDeath()) return;

            AudioDistortionFilter distFilter = PlayerDistortionManager.GetFilterForPlayer(__instance);
            if (distFilter) distFilter.distortionLevel = 0f;
            if (__instance.GetComponent<LowQComponent>()) __instance.GetComponent<LowQComponent>().UpgradeQuality();
            if (__instance.GetComponent<SpectrumComponent>()) __instance.GetComponent<SpectrumComponent>().StopMusic();
            if (__instance.GetComponent<RotateComponent>()) __instance.GetComponent<RotateComponent>().StopRotating();

            if (causeOfDeath != CauseOfDeath.Blast) return;

            // An explosion counts when it happened under 0.3 seconds ago and within 20 units of
            // the player; each match sends its own request to the server.
            foreach (var data in StunGrenadePatch.boomPositions)
            {
                var delta = Time.time - data.Key;
                float distance = Vector3.Distance(data.Value, __instance.transform.position);
                if (delta >= 0.3f || distance >= 20) continue;

                if (Assets.LeFauxClip == null)
                {
                    ModBase.Instance.logger.LogWarning("LeFauxClip null");
                    return;
                }

                Networker.Instance.PlayFauxServerRpc(data.Value);
            }
        }

        /// <summary>
        /// Must be run as a coroutine: builds a throwaway 3D audio object with distortion at pos,
        /// waits 0.25 seconds, plays the clip and destroys the object one second after the clip
        /// would end.
        /// </summary>
        public static IEnumerator WaitAndPlay(Vector3 pos)
        {
            GameObject obj = new("TempAudio")
            {
                transform = { position = pos }
            };
            AudioSource source = obj.AddComponent<AudioSource>();
            source.clip = Assets.LeFauxClip;
            source.volume = 1f;
            source.spatialBlend = 1f;
            source.spread = 45f;
            source.minDistance = 3f;
            source.maxDistance = 30f;
            AudioDistortionFilter filter = obj.AddComponent<AudioDistortionFilter>();
            filter.distortionLevel = .6f;

            yield return new WaitForSeconds(0.25f);
            source.Play();

            UnityEngine.Object.Destroy(obj, Assets.LeFauxClip.length + 1);
        }
    }
}
