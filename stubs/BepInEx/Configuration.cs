// Stand-in for BepInEx's KeyboardShortcut (BepInEx.Configuration): a key, down in the frame it was
// pressed. The key state it reads is the host's (KeyInput below), as there is no keyboard here: no
// key is down unless a host-side call pressed one.
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        private readonly KeyCode _mainKey;

        public KeyboardShortcut(KeyCode mainKey) => _mainKey = mainKey;

        public bool IsDown() => _mainKey != KeyCode.None && KeyInput.GetKeyDown(_mainKey);
    }

    // The host's key state. A key pressed between frames is down during the next frame
    // (EngineLoop.Step counts the frame, then runs Update).
    internal static class KeyInput
    {
        private static readonly Dictionary<KeyCode, int> DownFrame = new();

        internal static void Press(KeyCode key) => DownFrame[key] = Time.frameCount + 1;
        internal static bool GetKeyDown(KeyCode key) => DownFrame.TryGetValue(key, out var frame) && frame == Time.frameCount;
    }
}
