/*
 * Holds the mod's identifier, display name, version string and an internal test-mode flag.
 */
using UnityEngine;

namespace LCGarriDor
{
    public static class ModConstants
    {
        // Base values
        public const string MOD_GUID = "LCGarriDor";
        public const string MOD_NAME = "Plan d'assassin";
        public const string MOD_VERSION = "2.9.1";
        internal static readonly bool TestMode = false;
    }
}
