// Stand-in for Unity's player loop (UnityEngine.CoreModule): Time, the seedable Random, coroutines
// and their yield instructions, and EngineLoop, the host-side call that advances the game by a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        // Kept in double so that long runs of small steps do not drift.
        internal static double exactTime, exactRealtime;
        public static float time => (float)exactTime;
        public static float deltaTime { get; internal set; } = 0.02f;
        /// <summary>
        /// Unlike Unity, where this follows the wall clock, it advances only by each Step's dt, so
        /// it stands still between steps and always equals time's progress.
        /// </summary>
        public static float realtimeSinceStartup => (float)exactRealtime;
        public static int frameCount { get; internal set; }
    }

    /// <summary>Xorshift128, seedable with InitState so a test can fix its draws.</summary>
    public static class Random
    {
        private static uint _x, _y, _z, _w;
        static Random() => InitState(Environment.TickCount);

        public static void InitState(int seed)
        {
            _x = (uint)seed;
            _y = _x * 1812433253u + 1;
            _z = _y * 1812433253u + 1;
            _w = _z * 1812433253u + 1;
        }

        private static uint Next()
        {
            var t = _x ^ (_x << 11);
            _x = _y; _y = _z; _z = _w;
            return _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
        }

        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
    }


    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new();
        internal Func<bool> waiting;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }
    }

    /// <summary>
    /// The stand-in host's frame loop. A host-side call (the start, a test) advances time with Step:
    /// pending Starts run, then Update and LateUpdate on enabled behaviours of active objects,
    /// coroutines resume, and delayed Destroys happen.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<GameObject> Live = new();
        private static readonly List<Coroutine> Coroutines = new();
        private static readonly List<(Object target, float at)> Destroys = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Magic = new();

        /// <summary>Exceptions thrown by game code called from the loop, logged as Unity does.</summary>
        public static readonly List<Exception> Exceptions = new();

        internal static IEnumerable<GameObject> AllLiveGameObjects => Live.Where(g => !g.destroyed).ToList();

        internal static void Register(GameObject go) { if (!Live.Contains(go)) Live.Add(go); }
        internal static void Unregister(GameObject go) => Live.Remove(go);

        internal static void Call(Component target, string method)
        {
            var key = (target.GetType(), method);
            if (!Magic.TryGetValue(key, out var info))
            {
                for (var t = target.GetType(); t != null && info == null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                Magic[key] = info;
            }
            if (info == null) return;
            // The return value is dropped, so an IEnumerator Start never runs its body here,
            // whereas Unity runs an IEnumerator Start as a coroutine.
            try { info.Invoke(target, null); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void ScheduleDestroy(Object target, float delay) => Destroys.Add((target, Time.time + delay));

        internal static void StartCoroutine(Coroutine co)
        {
            Coroutines.Add(co);
            Advance(co);
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var co in Coroutines.Where(which).ToList()) co.done = true;
        }

        /// <summary>Runs the coroutine until its next wait, and sets what it waits for.</summary>
        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                bool moved;
                var top = co.stack.Peek();
                try { moved = top.MoveNext(); }
                catch (Exception e) { co.done = true; Report(e); return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var frame = Time.frameCount;
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        var until = Time.time + w.seconds;
                        co.waiting = () => Time.time >= until - 1e-4f;
                        return;
                    case Coroutine other:
                        co.waiting = () => other.done;
                        return;
                    case CustomYieldInstruction custom:
                        co.waiting = () => !custom.keepWaiting;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    // WaitForEndOfFrame and WaitForFixedUpdate land here too and resume on the
                    // next Step; in Unity the first resumes later in the same frame and the second
                    // after the next FixedUpdate.
                    default:
                        co.waiting = () => Time.frameCount > frame;
                        return;
                }
            }
        }

        public static void Step(float dt = 0.02f)
        {
            Time.deltaTime = dt;
            Time.exactTime += dt;
            Time.exactRealtime += dt;
            Time.frameCount++;

            var behaviours = Active().ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                if (!b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                Call(b, "Start");
            }
            // Step never calls FixedUpdate, so FixedUpdate methods never run here, while Unity
            // calls them on its fixed timestep.
            foreach (var b in behaviours.Where(b => b.started && b.isActiveAndEnabled && !b.destroyed)) Call(b, "Update");

            foreach (var co in Coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.waiting == null || co.waiting()) Advance(co);
            }
            Coroutines.RemoveAll(c => c.done);

            foreach (var b in behaviours.Where(b => b.started && b.isActiveAndEnabled && !b.destroyed)) Call(b, "LateUpdate");

            foreach (var d in Destroys.Where(d => d.at <= Time.time + 1e-4f).ToList())
            {
                Destroys.Remove(d);
                Object.DestroyImmediate(d.target);
            }
        }

        private static IEnumerable<Behaviour> Active() =>
            Live.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>().ToList());

        public static void RunFor(float seconds, float dt = 0.02f)
        {
            var end = Time.time + seconds - 1e-4f;
            while (Time.time < end) Step(dt);
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds, float dt = 0.02f)
        {
            var end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Step(dt);
            }
            return true;
        }

        /// <summary>Destroys every scene object and stops every coroutine.</summary>
        public static void Reset()
        {
            foreach (var go in Live.Where(g => g.transform.parent == null).ToList()) Object.DestroyImmediate(go);
            Coroutines.Clear();
            Destroys.Clear();
        }
    }
}
