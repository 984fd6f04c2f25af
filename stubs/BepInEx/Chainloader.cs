// Stand-in for BepInEx's Chainloader (BepInEx.Bootstrap): finds the plug-in classes (BepInPlugin) in
// the DLLs of a folder, orders them by their dependencies, leaves out one whose dependency is
// missing, too old or failed, and adds each to the one manager object so that its Awake runs. A
// plug-in whose Awake throws is logged and the next one is started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = Logging.Logger.CreateLogSource("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        public static GameObject ManagerObject { get; private set; }

        // Loads the plug-ins found in the folder's DLLs and returns those started, in start order.
        // A DLL whose assembly is already loaded in the process from that file (e.g. the stand-ins,
        // which hold the LCTarotCard plug-in) is used as that loaded assembly, so no type exists twice.
        public static List<PluginInfo> LoadPlugins(string folder)
        {
            var started = new List<PluginInfo>();
            if (!Directory.Exists(folder))
            {
                Log.LogError($"Plugin folder {folder} does not exist");
                return started;
            }

            var candidates = new List<PluginInfo>();
            foreach (var path in Directory.GetFiles(folder, "*.dll").OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
            {
                var assembly = LoadAssembly(path);
                if (assembly == null) continue;
                foreach (var type in PluginTypes(assembly))
                    candidates.Add(PluginInfo.For(type, path));
            }
            Log.LogInfo($"{candidates.Count} plugin{(candidates.Count == 1 ? "" : "s")} to load");

            var byGuid = candidates.ToDictionary(c => c.Metadata.GUID);
            var state = new Dictionary<string, bool>(); // true: started; false: left out
            foreach (var info in candidates) Resolve(info, byGuid, state, started);
            return started;
        }

        private static bool Resolve(PluginInfo info, Dictionary<string, PluginInfo> byGuid, Dictionary<string, bool> state, List<PluginInfo> started)
        {
            var guid = info.Metadata.GUID;
            if (state.TryGetValue(guid, out var done)) return done;

            var problems = new List<string>();
            foreach (var dependency in info.Dependencies)
            {
                Version version = null;
                if (byGuid.TryGetValue(dependency.DependencyGUID, out var dependencyInfo))
                {
                    if (!Resolve(dependencyInfo, byGuid, state, started))
                    {
                        problems.Add($"{dependency.DependencyGUID} (failed to load)");
                        continue;
                    }
                    version = dependencyInfo.Metadata.Version;
                }
                else if (PluginInfos.TryGetValue(dependency.DependencyGUID, out var loaded))
                    version = loaded.Metadata.Version;

                if (version == null) problems.Add($"{dependency.DependencyGUID} (v{dependency.MinimumVersion} or newer, missing)");
                else if (version < dependency.MinimumVersion)
                    problems.Add($"{dependency.DependencyGUID} (v{dependency.MinimumVersion} or newer, found v{version})");
            }

            if (problems.Count > 0)
            {
                Log.LogError($"Could not load [{info}] because it has missing dependencies: {string.Join(", ", problems)}");
                state[guid] = false;
                return false;
            }

            var ok = Start(info);
            state[guid] = ok;
            if (ok) started.Add(info);
            return ok;
        }

        private static bool Start(PluginInfo info)
        {
            if (ManagerObject == null) ManagerObject = new GameObject("BepInEx_Manager");

            Log.LogInfo($"Loading [{info}]");
            PluginInfos[info.Metadata.GUID] = info;
            try
            {
                // The frame loop catches what Awake throws (as Unity does) and records it; report
                // it here too, under this plug-in's name, and go on.
                var before = EngineLoop.Exceptions.Count;
                ManagerObject.AddComponent(info.Type);
                foreach (var thrown in EngineLoop.Exceptions.Skip(before).ToList())
                {
                    Log.LogError($"Error in Awake of [{info}] : {thrown.Message}");
                    Log.LogError(thrown);
                }
                return true;
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException { InnerException: not null } t ? t.InnerException : e;
                PluginInfos.Remove(info.Metadata.GUID);
                Log.LogError($"Error loading [{info}] : {inner.Message}");
                Log.LogError(inner);
                return false;
            }
        }

        private static Assembly LoadAssembly(string path)
        {
            AssemblyName name;
            try { name = AssemblyName.GetAssemblyName(path); }
            catch (Exception) { return null; } // not a managed assembly

            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => string.Equals(a.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            var same = loaded.FirstOrDefault(a => !a.IsDynamic && string.Equals(Path.GetFullPath(a.Location), Path.GetFullPath(path), StringComparison.Ordinal));
            if (same != null) return same;
            // A copy of a loaded assembly in another folder is loaded on its own, with its own statics.
            try { return loaded.Count > 0 ? Assembly.LoadFile(Path.GetFullPath(path)) : Assembly.LoadFrom(path); }
            catch (Exception e)
            {
                Log.LogWarning($"Skipping {Path.GetFileName(path)}: {e.Message}");
                return null;
            }
        }

        // Only assemblies that are, or reference, the assembly holding BepInPlugin can hold plug-ins;
        // the others (test frameworks and such) are not searched.
        private static IEnumerable<Type> PluginTypes(Assembly assembly)
        {
            var bepinex = typeof(BepInPlugin).Assembly;
            if (assembly != bepinex && assembly.GetReferencedAssemblies().All(r => r.Name != bepinex.GetName().Name))
                return Array.Empty<Type>();
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t => t.IsClass && !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) &&
                                    t.GetCustomAttribute<BepInPlugin>() != null);
        }
    }
}
