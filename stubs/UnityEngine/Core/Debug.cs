// Stand-in for UnityEngine.Debug: logging that raises Application.logMessageReceived, as the player's log does.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // Where a headless player's log goes (type, message, stack trace); the host prints it, tests may listen to logMessageReceived instead.
        public static Action<LogType, string, string> Sink = (type, message, stackTrace) => Console.Error.WriteLine(message);

        public static bool isDebugBuild
        {
            // Always false here, unlike Unity, which returns true in the editor and in development
            // builds.
            get { return false; }
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Sink?.Invoke(type, type == LogType.Log ? text : type + ": " + text, stackTrace ?? "");
            Application.RaiseLog(text, stackTrace ?? "", type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message, null);
        }

        public static void Log(object message, Object context)
        {
            // The context object is ignored, unlike Unity, which uses it to point at that object
            // in the editor.
            Write(LogType.Log, message, null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, Environment.StackTrace);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message, Environment.StackTrace);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), Environment.StackTrace);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed", Environment.StackTrace);
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message, Environment.StackTrace);
            }
        }

        public static void Assert(bool condition, object message, Object context)
        {
            Assert(condition, message);
        }

        /// <summary>
        /// Draws nothing, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true)
        {
        }

        /// <summary>
        /// Does nothing, unlike Unity, which pauses the editor.
        /// </summary>
        public static void Break()
        {
        }
    }
}
