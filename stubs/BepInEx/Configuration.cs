// Stand-in for BepInEx's KeyboardShortcut (BepInEx.Configuration): a main key plus modifiers, down in
// the frame its main key was pressed while the modifiers are held. The key state it reads is the
// host's (KeyInput below), as there is no keyboard here: no key is down unless a host-side call
// pressed one.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers ?? new KeyCode[0];
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Enumerable.Empty<KeyCode>();

        public bool IsDown() => MainKey != KeyCode.None && KeyInput.GetKeyDown(MainKey) && Modifiers.All(KeyInput.GetKey);
    }

    // The host's key state. A key pressed between frames is down during the next frame
    // (EngineLoop.Step counts the frame, then runs Update) and held until released.
    internal static class KeyInput
    {
        private static readonly HashSet<KeyCode> Held = new();
        private static readonly Dictionary<KeyCode, int> DownFrame = new();

        internal static void Press(KeyCode key)
        {
            Held.Add(key);
            DownFrame[key] = Time.frameCount + 1;
        }

        internal static void Release(KeyCode key) => Held.Remove(key);

        internal static bool GetKey(KeyCode key) => Held.Contains(key);
        internal static bool GetKeyDown(KeyCode key) => DownFrame.TryGetValue(key, out var frame) && frame == Time.frameCount;
    }
}
