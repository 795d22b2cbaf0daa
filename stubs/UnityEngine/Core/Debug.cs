// Stand-in for UnityEngine.Debug: writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }

        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            var line = type == LogType.Log ? text : type + ": " + text;
            if (Application.logToConsole) (type == LogType.Log ? Console.Out : Console.Error).WriteLine(line);
            Application.RaiseLog(text, type == LogType.Exception ? message.ToString() : "", type);
        }
    }
}
