// Internal helper for the math stand-ins' ToString: Unity's fixed-point, invariant-culture text.
using System.Globalization;

namespace UnityEngine
{
    internal static class MathFormat
    {
        // Like Mono/Unity, a value that rounds to zero prints without a minus sign ("0.00", not "-0.00").
        internal static string F(float value, string format)
        {
            string s = value.ToString(format, CultureInfo.InvariantCulture);
            if (s.Length > 1 && s[0] == '-')
            {
                for (int i = 1; i < s.Length; i++)
                    if (s[i] >= '1' && s[i] <= '9') return s;
                return s.Substring(1);
            }
            return s;
        }

        internal static string Join(string format, params float[] values)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++) parts[i] = F(values[i], format);
            return string.Join(", ", parts);
        }
    }
}
