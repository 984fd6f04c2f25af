using GameNetcodeStuff;
using UnityEngine;

namespace LCGarriDor.Utils;

/// <summary>
/// Hands out the distortion filter on each player's voice, adding it the first time.
/// </summary>
public static class PlayerDistortionManager
{
    /// <summary>
    /// Null while the player has no voice source. A new filter starts undistorted.
    /// </summary>
    public static AudioDistortionFilter GetFilterForPlayer(PlayerControllerB player)
    {
        AudioSource voice = player.currentVoiceChatAudioSource;
        if (voice == null) return null;
        AudioDistortionFilter filter = voice.GetComponent<AudioDistortionFilter>();
        if (filter != null) return filter;
        filter = voice.gameObject.AddComponent<AudioDistortionFilter>();
        filter.distortionLevel = 0f;
        return filter;
    }
}
