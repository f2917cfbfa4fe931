// Stand-in for UnityEngine.StackTraceUtility and GUIUtility: the current managed stack trace, and an in-process clipboard.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            // The text is .NET's StackTrace layout, not the layout of Unity's own stack traces.
            return new StackTrace(1, true).ToString();
        }

        public static string ExtractStringFromException(object exception)
        {
            return exception is Exception e ? e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace : "";
        }
    }

    public class GUIUtility
    {
        private static string sSystemCopyBuffer = "";

        public static string systemCopyBuffer
        {
            get { return sSystemCopyBuffer; }
            set { sSystemCopyBuffer = value ?? ""; }
        }

        public static int hotControl { get; set; }

        public static int keyboardControl { get; set; }
    }
}
