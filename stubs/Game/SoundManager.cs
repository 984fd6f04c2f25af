// Stand-in for the host game's SoundManager (Assembly-CSharp): holds the landed level's ambience.
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }

    public LevelAmbienceLibrary currentLevelAmbience;

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
