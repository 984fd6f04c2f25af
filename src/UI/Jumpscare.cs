/*
 * Plays a randomly chosen clip from Assets.NClips full-screen, then hides it again. PlayOnScreen
 * starts the Scare coroutine only when none is running. The coroutine shows child 0 for the clip's
 * length and then stops the player. Start must run first, because it sets the video element and
 * the player.
 */
using System.Collections;
using LCGarriDor.AssetLoader;
using UnityEngine;
using UnityEngine.Video;

namespace LCGarriDor.UI;

public class Jumpscare : MonoBehaviour
{
    /// <summary>
    /// This flag is set for the whole run of Scare, so a call that overlaps a running scare is
    /// ignored.
    /// </summary>
    private bool isCurrentlyActive = false;
    private GameObject videoElement;
    private VideoPlayer player;

    private void Start()
    {
        videoElement = transform.GetChild(0).gameObject;
        videoElement.SetActive(false);
        player = gameObject.GetComponent<VideoPlayer>();
        // This sends the video's audio track 0 to the AudioSource on this object.
        player.SetTargetAudioSource(0, gameObject.GetComponent<AudioSource>());
    }

    public void PlayOnScreen()
    {
        if (isCurrentlyActive) return;
        StartCoroutine(Scare());
    }

    private IEnumerator Scare()
    {
        isCurrentlyActive = true;
        // Random.Range with ints excludes its upper bound, so any index from 0 to Count-1 can be
        // chosen.
        VideoClip clip = Assets.NClips[Random.Range(0, Assets.NClips.Count)];
        float clipTime = (float)clip.length;
        player.clip = clip;
        player.Play();
        videoElement.SetActive(true);
        yield return new WaitForSeconds(clipTime);
        videoElement.SetActive(false);
        player.Stop();
        isCurrentlyActive = false;
    }
}
