// Part of the Unity engine stand-in: Debug. Log lines go to the console (stdout) and to
// EngineLoop.LogHook when one is set.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static readonly object gate = new object();

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            lock (gate) Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            EngineLoop.LogHook?.Invoke(type, text);
        }
    }
}
