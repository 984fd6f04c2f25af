// Stand-in for Unity's small engine services (UnityEngine.CoreModule): Debug writing to the
// console, Application and QualitySettings holding what is set, the attributes and KeyCode.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine($"[Unity] {message}");
        public static void LogWarning(object message) => Console.WriteLine($"[Unity Warning] {message}");
        public static void LogError(object message) => Console.WriteLine($"[Unity Error] {message}");
        public static void LogException(Exception exception) => Console.WriteLine($"[Unity Exception] {exception}");
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public enum KeyCode { None = 0, BackQuote = 96 }
}
