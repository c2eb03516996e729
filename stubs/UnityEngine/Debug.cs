// Stands in for the Unity engine: UnityEngine.Debug (writes to the console and raises Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public sealed class Debug
    {
        static void Write(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Log)
                Console.WriteLine(condition);
            else if (type == LogType.Warning)
                Console.WriteLine("Warning: " + condition);
            else
                Console.Error.WriteLine((type == LogType.Exception ? "" : "Error: ") + condition + (string.IsNullOrEmpty(stackTrace) ? "" : Environment.NewLine + stackTrace));
            Application.RaiseLogMessage(condition, stackTrace ?? "", type);
        }

        public static void Log(object message)
        {
            Write(message == null ? "Null" : message.ToString(), "", LogType.Log);
        }

        /// <summary>
        /// The context object is ignored here; Unity uses it only to point at an object from the
        /// editor's console, so the logged text is the same.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Write(message == null ? "Null" : message.ToString(), "", LogType.Warning);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Write(message == null ? "Null" : message.ToString(), "", LogType.Error);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }
    }
}
