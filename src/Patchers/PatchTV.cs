using System.Linq;
using HarmonyLib;
using LCGarriDor.AssetLoader;
using UnityEngine;
using UnityEngine.Video;

namespace LCGarriDor.Patchers
{
    [HarmonyPatch(typeof(TVScript))]
    internal class PatchTV
    {
        /// <summary>
        /// The clips are appended once per TV, on its first Update: a TV that already holds the
        /// added clip is left as it is, and a TV loaded later gets it too.
        /// </summary>
        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        public static void PatchUpdate(TVScript __instance)
        {
            if (__instance.tvClips.Contains(Assets.TintinClip)) return;

            // Both arrays grow by one and the new entry goes last, so each audio clip keeps the
            // same index as its video clip.
            AudioClip[] newAudioClips = new AudioClip[__instance.tvAudioClips.Length + 1];
            VideoClip[] newVideoClips = new VideoClip[__instance.tvClips.Length + 1];

            for (int i = 0; i < __instance.tvAudioClips.Length; ++i)
                newAudioClips[i] = __instance.tvAudioClips[i];

            for (int i = 0; i < __instance.tvClips.Length; ++i)
                newVideoClips[i] = __instance.tvClips[i];

            newAudioClips[newAudioClips.Length - 1] = Assets.TintinAudio;
            newVideoClips[newVideoClips.Length - 1] = Assets.TintinClip;

            __instance.tvAudioClips = newAudioClips;
            __instance.tvClips = newVideoClips;
        }
    }
}
