// Stand-in for UnityEngine.Debug: console messages, written to standard error with their level.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message, Object context = null) => Write("Log", message);
        public static void LogError(object message, Object context = null) => Write("Error", message);
        public static void LogException(Exception exception, Object context = null) => Write("Exception", exception);

        private static void Write(string level, object message) => Console.Error.WriteLine($"[{level}] {message}");
    }
}
