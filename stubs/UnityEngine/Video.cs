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

        [NonSerialized] private bool _playing;
        [NonSerialized] private float _startedAt;
        [NonSerialized] private double _offset;

        /// <summary>Setting another clip stops the one playing, as changing the source does.</summary>
        public VideoClip clip
        {
            get => _clip;
            set { if (value != _clip) { Stop(); _clip = value; } }
        }

        public bool isPlaying => isActiveAndEnabled && _playing && _clip != null && Time.time - _startedAt < _clip.length;

        /// <summary>Seconds into the clip; while stopped, where the next Play starts.</summary>
        public double time
        {
            get => _playing && _clip != null ? Math.Min(Time.time - _startedAt, _clip.length) : _offset;
            set { if (_playing) _startedAt = Time.time - (float)value; else _offset = value; }
        }

        public void Play()
        {
            if (_clip == null || !isActiveAndEnabled || isPlaying) return;
            _playing = true;
            _startedAt = Time.time - (float)_offset;
            _offset = 0;
            played.Add(_clip);
            PlayedLog.Add(new VideoPlay { player = this, clip = _clip, position = transform.position, time = Time.time });
        }

        public void Stop()
        {
            _playing = false;
            _offset = 0;
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            while (_audioTargets.Count <= trackIndex) _audioTargets.Add(null);
            _audioTargets[trackIndex] = source;
        }

        private void OnDisable() => Stop();
    }
}
