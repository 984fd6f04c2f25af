// Stand-in for BepInEx's plug-in model (BepInEx): the BepInPlugin and BepInDependency attributes, the
// PluginInfo the Chainloader keeps for each plug-in, and BaseUnityPlugin, the MonoBehaviour a
// plug-in derives from (its Logger is ready when its Awake runs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion)
        {
            this.DependencyGUID = DependencyGUID;
            MinimumVersion = System.Version.TryParse(MinimumDependencyVersion, out var v) ? v : new Version(0, 0);
        }

        public string DependencyGUID { get; }
        public Version MinimumVersion { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; } = Array.Empty<BepInDependency>();
        public string Location { get; internal set; }
        internal Type Type { get; set; }

        internal static PluginInfo For(Type type, string location) => new()
        {
            Metadata = type.GetCustomAttribute<BepInPlugin>(),
            Dependencies = type.GetCustomAttributes<BepInDependency>().ToArray(),
            Location = location,
            Type = type,
        };

        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }

    /// <summary>
    /// Unlike BepInEx's BaseUnityPlugin, which also gives a plug-in its Info and Config, this stub
    /// gives it only a Logger.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = Logging.Logger.CreateLogSource(metadata?.Name ?? GetType().Name);
        }

        protected ManualLogSource Logger { get; }
    }
}
