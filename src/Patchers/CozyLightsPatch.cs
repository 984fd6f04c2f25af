/*
 * Ties the cozy lights' on state to a disco component two levels up the hierarchy. Before SetAudio
 * runs, the private cozyLightsOn flag is overwritten with DiscoActive, and lights without that
 * grandparent component are left to the original logic.
 */
using HarmonyLib;
using LCGarriDor.Components;
using UnityEngine;

namespace LCGarriDor.Patchers
{
    [HarmonyPatch(typeof(CozyLights))]
    public class CozyLightsPatch
    {
        [HarmonyPatch("SetAudio")]
        [HarmonyPrefix]
        static void SetAudioPatch(CozyLights __instance, ref bool ___cozyLightsOn)
        {
            if (__instance == null
                || __instance.gameObject == null
                || __instance.gameObject.transform.parent == null
                || __instance.gameObject.transform.parent.parent == null
                || __instance.gameObject.transform.parent.parent.GetComponent<DiscoComponent>() == null)
                return;

            DiscoComponent disco = __instance.gameObject.transform.parent.parent.GetComponent<DiscoComponent>();

            ___cozyLightsOn = disco.DiscoActive;
        }
    }
}
