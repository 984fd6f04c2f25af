// Stand-in for Unity's video (UnityEngine.VideoModule): VideoClip with a length, VideoPlayer playing
// it on the frame loop's clock (Time.time) and keeping what it played.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; internal set; }
        internal VideoClip() { }
    }

    /// <summary>One video shown: which player played which clip, where and when.</summary>
    public sealed class VideoPlay
    {
        public VideoPlayer player;
        public VideoClip clip;
        public Vector3 position;
        public float time;
        public override string ToString() => $"{clip?.name} at {time:0.00}s on {player?.name}";
    }

    public sealed class VideoPlayer : Behaviour
    {
        /// <summary>Every clip any player started in this process, in order.</summary>
        public static readonly List<VideoPlay> PlayedLog = new();
        /// <summary>The clips this player started, in order.</summary>
        public readonly List<VideoClip> played = new();

        private VideoClip _clip;
        private readonly List<AudioSource> _audioTargets = new();
        public bool isLooping { get; set; }

        [NonSerialized] private bool _playing, _paused;
        [NonSerialized] private float _startedAt;
        [NonSerialized] private double _offset;

        /// <summary>Setting another clip stops the one playing, as changing the source does.</summary>
        public VideoClip clip
        {
            get => _clip;
            set { if (value != _clip) { Stop(); _clip = value; } }
        }

        public bool isPlaying => isActiveAndEnabled && _playing && !_paused && _clip != null && (isLooping || Time.time - _startedAt < _clip.length);
        public bool isPaused => _paused;

        public double time
        {
            get
            {
                if (!_playing || _paused || _clip == null) return _offset;
                double t = Time.time - _startedAt;
                return isLooping && _clip.length > 0 ? t % _clip.length : Math.Min(t, _clip.length);
            }
            set { if (_playing && !_paused) _startedAt = Time.time - (float)value; else _offset = value; }
        }

        public void Play()
        {
            if (_clip == null || !isActiveAndEnabled || isPlaying) return;
            var resumed = _paused;
            _playing = true;
            _paused = false;
            _startedAt = Time.time - (float)_offset;
            _offset = 0;
            if (resumed) return;
            played.Add(_clip);
            PlayedLog.Add(new VideoPlay { player = this, clip = _clip, position = transform.position, time = Time.time });
        }

        public void Pause()
        {
            if (!isPlaying) return;
            _offset = time;
            _paused = true;
        }

        public void Stop()
        {
            _playing = _paused = false;
            _offset = 0;
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            while (_audioTargets.Count <= trackIndex) _audioTargets.Add(null);
            _audioTargets[trackIndex] = source;
        }

        public AudioSource GetTargetAudioSource(ushort trackIndex) => trackIndex < _audioTargets.Count ? _audioTargets[trackIndex] : null;

        private void OnDisable() => Stop();
    }
}
