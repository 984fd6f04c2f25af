// Stand-in for the LCTarotCard plug-in's resources (LCTarrotCard.Ressource): its burn material and
// the clips a card plays as it is pulled, plain placeholders made in code (no bundle, no art).
using System.Collections.Generic;
using UnityEngine;

namespace LCTarrotCard.Ressource
{
    public static class Assets
    {
        public static class Materials
        {
            public static readonly Material BurnAqua = new() { name = "BurnAqua", color = new Color(0f, 1f, 1f, 1f) };
        }

        public static readonly List<AudioClip> PullCardClips = new()
        {
            new AudioClip { name = "pull1", length = 1.2f },
            new AudioClip { name = "pull2", length = 1.4f },
            new AudioClip { name = "pull3", length = 1.5f },
        };
    }
}
