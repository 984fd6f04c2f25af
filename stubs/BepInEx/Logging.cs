// Stand-in for BepInEx's logging (BepInEx.Logging): log sources that write each line to the console
// with its level and source, BepInEx-style ("[Info   :LCGarriDor] text"), and keep it in a
// process-wide history that a run or a test can read back.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug,
    }

    public sealed class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }

        public override string ToString() => $"[{Level,-7}:{Source.SourceName}] {Data}";
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void Log(LogLevel level, object data) => Logger.Write(new LogEventArgs(data, level, this));
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }

    public static class Logger
    {
        private static readonly List<LogEventArgs> _history = new();

        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);

        // Every line logged through any source in this process, oldest first.
        public static IReadOnlyList<LogEventArgs> History
        {
            get { lock (_history) return _history.ToArray(); }
        }

        internal static void Write(LogEventArgs entry)
        {
            lock (_history) _history.Add(entry);
            Console.WriteLine(entry.ToString());
        }
    }
}
