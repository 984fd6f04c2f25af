// Stand-in for small ship objects of the host game (Assembly-CSharp): CozyLights (the Disco Ball's
// light and music controller), AutoParentToShip (keeps a placed unlockable on the ship),
// AudioReverbPresets and AudioReverbTrigger (the reverb zones a player is put in).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public class CozyLights : MonoBehaviour
{
    public AudioSource turnOnAudio;
    public Animator cozyLightsAnimator;
    private bool cozyLightsOn;

    /// <summary>The music plays while the lights are on and stops when they go off.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetAudio()
    {
        if (cozyLightsAnimator != null) cozyLightsAnimator.SetBool("on", cozyLightsOn);
        if (turnOnAudio == null) return;
        if (cozyLightsOn)
        {
            if (!turnOnAudio.isPlaying) turnOnAudio.Play();
        }
        else if (turnOnAudio.isPlaying) turnOnAudio.Stop();
    }
}

public class AutoParentToShip : MonoBehaviour
{
    public Vector3 positionOffset;

    private void LateUpdate()
    {
        var ship = StartOfRound.Instance != null ? StartOfRound.Instance.elevatorTransform : null;
        if (ship == null) return;
        transform.position = ship.TransformPoint(positionOffset);
        transform.rotation = ship.rotation;
    }
}

public class AudioReverbPresets : MonoBehaviour
{
    public AudioReverbTrigger[] audioPresets = new AudioReverbTrigger[0];
}

public class AudioReverbTrigger : MonoBehaviour
{
    public readonly List<PlayerControllerB> playersChanged = new();

    public void ChangeAudioReverbForPlayer(PlayerControllerB pScript)
    {
        playersChanged.Add(pScript);
    }
}
