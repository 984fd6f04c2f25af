// Stand-in for Unity's audio (UnityEngine.AudioModule): AudioClip with a length and a load state,
// AudioSource playing clips on the frame loop's clock (Time.time) and keeping what it played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
        public AudioDataLoadState loadState { get; internal set; } = AudioDataLoadState.Loaded;

        internal AudioClip() { }

        /// <summary>
        /// Loading here is instant and always succeeds, so loadState goes straight to Loaded; in
        /// Unity a clip loaded in the background passes through Loading and can end as Failed.
        /// </summary>
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
    }

    /// <summary>One sound heard: which source played which clip, where, when and how loud.</summary>
    public sealed class AudioPlay
    {
        public AudioSource source;
        public AudioClip clip;
        public Vector3 position;
        public float time, volume;
        public bool oneShot;
        public override string ToString() => $"{clip?.name} at {time:0.00}s from {source?.name}";
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>Every sound any source played in this process, in order.</summary>
        public static readonly List<AudioPlay> PlayedLog = new();
        /// <summary>The clips this source played (Play and PlayOneShot), in order.</summary>
        public readonly List<AudioClip> played = new();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        [NonSerialized] private AudioClip _playing;
        [NonSerialized] private float _startedAt;
        [NonSerialized] private readonly List<(AudioClip clip, float end)> _oneShots = new();

        /// <summary>
        /// A clip counts as sounding for its length in Time.time seconds whatever the pitch, and
        /// Time.time only moves with EngineLoop.Step; in Unity a source at pitch 2 ends a clip in
        /// half its length.
        /// </summary>
        private bool ClipSounding => _playing != null && (loop || Time.time - _startedAt < _playing.length);

        public bool isPlaying => isActiveAndEnabled && (ClipSounding || _oneShots.Exists(s => s.end > Time.time));

        private bool CanPlay(AudioClip c, string what)
        {
            if (c == null) { Debug.LogWarning($"{what} was called with a null AudioClip on {name}."); return false; }
            if (!isActiveAndEnabled) { Debug.LogWarning($"Can not play a disabled audio source ({name})."); return false; }
            if (c.loadState != AudioDataLoadState.Loaded) c.LoadAudioData();
            return true;
        }

        public void Play()
        {
            if (!CanPlay(clip, "Play")) return;
            _playing = clip;
            _startedAt = Time.time;
            Record(clip, volume, false);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (!CanPlay(clip, "PlayOneShot")) return;
            _oneShots.RemoveAll(s => s.end <= Time.time);
            _oneShots.Add((clip, Time.time + clip.length));
            Record(clip, volume * volumeScale, true);
        }

        public void Stop()
        {
            _playing = null;
            _oneShots.Clear();
        }

        private void OnDisable() => Stop();

        private void Record(AudioClip c, float vol, bool oneShot)
        {
            played.Add(c);
            PlayedLog.Add(new AudioPlay { source = this, clip = c, position = transform.position, time = Time.time, volume = vol, oneShot = oneShot });
        }

        /// <summary>Plays the clip from a temporary object at the position, removed when the clip ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }
    }

    public sealed class AudioDistortionFilter : Behaviour
    {
        public float distortionLevel { get; set; } = 0.5f;
    }
}
