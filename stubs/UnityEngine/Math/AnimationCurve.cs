// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (Unity's keyframed float curve), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Keyframe also carries weightedMode, inWeight and outWeight; this stub has no
    /// weights, so every segment is evaluated as an unweighted Hermite curve.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    // Cubic Hermite between keys (outTangent of the left key, inTangent of the right key);
    // clamped to the first/last value outside the key range; an infinite tangent makes a step.
    [Serializable]
    public sealed class AnimationCurve
    {
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = value != null ? new List<Keyframe>(value) : new List<Keyframe>();
                SortKeys();
            }
        }

        public int length => m_Keys.Count;

        public Keyframe this[int index] => m_Keys[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, value));
            return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        // Returns the new key's index, or -1 when a key already exists at that time.
        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Count; i++)
                if (m_Keys[i].time == key.time) return -1;
            int index = 0;
            while (index < m_Keys.Count && m_Keys[index].time < key.time) index++;
            m_Keys.Insert(index, key);
            return index;
        }

        // Adds a key with a smooth tangent taken from its neighbours.
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index < 0) return index;
            bool hasPrev = index > 0, hasNext = index < m_Keys.Count - 1;
            float tangent = 0f;
            if (hasPrev && hasNext)
            {
                Keyframe p = m_Keys[index - 1], n = m_Keys[index + 1];
                tangent = (n.value - p.value) / (n.time - p.time);
            }
            else if (hasPrev)
            {
                Keyframe p = m_Keys[index - 1];
                tangent = (value - p.value) / (time - p.time);
            }
            else if (hasNext)
            {
                Keyframe n = m_Keys[index + 1];
                tangent = (n.value - value) / (n.time - time);
            }
            m_Keys[index] = new Keyframe(time, value, tangent, tangent);
            return index;
        }

        /// <summary>
        /// Unity's AnimationCurve has preWrapMode and postWrapMode (ClampForever by default), which
        /// can loop or ping-pong past the end keys; this stub has neither, so outside the keys it
        /// always holds the end values as ClampForever does.
        /// </summary>
        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            Keyframe first = m_Keys[0], last = m_Keys[count - 1];
            if (count == 1 || time <= first.time) return first.value;
            if (time >= last.time) return last.value;

            int i = 1;
            while (i < count - 1 && m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            double dt = (double)k1.time - k0.time;
            if (dt <= 0.0) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

            double s = (time - k0.time) / dt;
            double s2 = s * s, s3 = s2 * s;
            double h00 = 2 * s3 - 3 * s2 + 1;
            double h10 = s3 - 2 * s2 + s;
            double h01 = -2 * s3 + 3 * s2;
            double h11 = s3 - s2;
            return (float)(h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent);
        }

        private void SortKeys() => m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
    }
}
