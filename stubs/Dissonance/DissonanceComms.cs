// Stand-in for Dissonance voice chat (Dissonance): the comms component and the local player's voice
// state. There is no microphone here: whether the local player speaks, and how loud, is set by the
// host session or a test on FindPlayer(LocalPlayerName).
using System;
using UnityEngine;

namespace Dissonance
{
    public class DissonanceComms : MonoBehaviour
    {
        [NonSerialized] private readonly VoicePlayerState _local = new("LocalPlayer");

        public bool IsMuted { get; set; }

        public string LocalPlayerName
        {
            get => _local.Name;
            set => _local.Name = value;
        }

        // Only the local player is in this one-process room.
        public VoicePlayerState FindPlayer(string playerId) => playerId != null && playerId == _local.Name ? _local : null;
    }

    public class VoicePlayerState
    {
        internal VoicePlayerState(string name) => Name = name;

        public string Name { get; internal set; }
        public bool IsSpeaking { get; set; }
        public float Amplitude { get; set; }
    }
}
