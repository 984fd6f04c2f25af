// Stand-in for the host game's TVScript (Assembly-CSharp): the ship's TV, playing its video clips with
// their sound, one after the other while it is on.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Video;

public class TVScript : MonoBehaviour
{
    public AudioClip[] tvAudioClips = new AudioClip[0];
    public VideoClip[] tvClips = new VideoClip[0];
    public AudioSource tvSFX;
    public VideoPlayer video;
    public bool tvOn;
    public int currentClip;

    public void TurnTVOnOff(bool on)
    {
        tvOn = on;
        if (on) PlayClip(currentClip);
        else
        {
            tvSFX.Stop();
            video.Stop();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        // When a clip's sound has ended, the next clip starts.
        if (tvOn && !tvSFX.isPlaying && tvClips.Length > 0) PlayClip((currentClip + 1) % tvClips.Length);
    }

    private void PlayClip(int index)
    {
        if (tvClips.Length == 0) return;
        currentClip = index % tvClips.Length;
        video.clip = tvClips[currentClip];
        video.Play();
        if (currentClip >= tvAudioClips.Length) return;
        tvSFX.clip = tvAudioClips[currentClip];
        tvSFX.Play();
    }
}
