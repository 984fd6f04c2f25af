// Stand-in for the host game's NoisemakerProp: a grabbable item that, used, plays one of its noise
// clips and makes a noise enemies hear (through RoundManager.PlayAudibleNoise).
using UnityEngine;

public class NoisemakerProp : GrabbableObject
{
    public AudioSource noiseAudio;
    public AudioClip[] noiseSFX;
    public float noiseRange = 20f;
    public float noiseLoudness = 1f;

    public override void Start()
    {
        base.Start();
        if (noiseAudio == null) noiseAudio = GetComponent<AudioSource>();
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        base.ItemActivate(used, buttonDown);
        if (!buttonDown || noiseSFX == null || noiseSFX.Length == 0) return;
        AudioClip clip = noiseSFX[Random.Range(0, noiseSFX.Length)];
        if (noiseAudio != null) noiseAudio.PlayOneShot(clip, noiseLoudness);
        if (RoundManager.Instance != null)
            RoundManager.Instance.PlayAudibleNoise(transform.position, noiseRange, noiseLoudness, 0,
                isInElevator && StartOfRound.Instance != null && StartOfRound.Instance.hangarDoorsClosed);
    }
}
