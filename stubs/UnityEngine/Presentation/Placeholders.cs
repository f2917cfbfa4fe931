// Stand-in for the UnityEngine namespaces the game imports without using them (Assertions, Profiling, Analytics, Playables): one type each, named as in Unity.
using System;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            IsTrue(condition, null);
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                Debug.LogError("Assertion failed. " + (message ?? "Value was False"));
            }
        }

        public static void IsNotNull(Object value)
        {
            IsNotNull(value, null);
        }

        public static void IsNotNull(Object value, string message)
        {
            if (value == null)
            {
                Debug.LogError("Assertion failed. " + (message ?? "Value was Null"));
            }
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }

        /// <summary>
        /// Sampling methods record nothing here, while Unity marks a profiler sample between
        /// BeginSample and EndSample.
        /// </summary>
        public static void BeginSample(string name)
        {
        }

        public static void BeginSample(string name, Object targetObject)
        {
        }

        public static void EndSample()
        {
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform
    }
}

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        public bool IsValid()
        {
            return false;
        }

        public void Destroy()
        {
        }
    }
}
