// Stand-in for UnityEngine.ParticleSystem and its modules: settings as plain state, and a play clock on Time.time, so a system
// that stops emitting (Stop, or the end of a non-looping duration) stays alive for its particles' start lifetime and then dies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private float mDuration = 5f;
        private bool mLoop = true;
        private bool mPlayOnAwake = true;
        private MinMaxCurve mStartLifetime = new MinMaxCurve(5f);
        private MinMaxGradient mStartColor = new MinMaxGradient(Color.white);
        private List<Burst> mBursts = new List<Burst>();
        private Vector3 mShapeScale = Vector3.one;
        [NonSerialized]
        private bool mStarted;
        [NonSerialized]
        private float mStartTime;
        [NonSerialized]
        private float mStopElapsed = float.PositiveInfinity;

        internal override void OnEngineAwake()
        {
            if (mPlayOnAwake)
            {
                PlaySelf();
            }
        }

        private float EmissionEnd
        {
            get { return mLoop ? mStopElapsed : Math.Min(mStopElapsed, mDuration); }
        }

        private bool AliveSelf
        {
            // Being alive depends on the clock alone, while Unity checks for particles that still
            // remain. For example, with duration 5, loop off and a start lifetime of 5, a system
            // played at time 0 counts as alive until time 10. If Stop is called at time 2 it
            // counts as alive until time 7.
            get { return mStarted && Time.time - mStartTime < EmissionEnd + mStartLifetime.constantMax; }
        }

        public bool isStopped
        {
            get { return !AliveSelf; }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null)
            {
                return new[] { this };
            }
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        private void PlaySelf()
        {
            if (mStarted && Time.time - mStartTime < EmissionEnd)
            {
                return;
            }
            mStarted = true;
            mStartTime = Time.time;
            mStopElapsed = float.PositiveInfinity;
        }

        public void Play()
        {
            foreach (ParticleSystem ps in Systems(true))
            {
                ps.PlaySelf();
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in Systems(true))
            {
                if (ps.mStarted)
                {
                    ps.mStopElapsed = Math.Min(ps.mStopElapsed, Time.time - ps.mStartTime);
                }
            }
        }

        public bool IsAlive()
        {
            foreach (ParticleSystem ps in Systems(true))
            {
                if (ps.AliveSelf)
                {
                    return true;
                }
            }
            return false;
        }

        [Serializable]
        public struct MinMaxCurve
        {
            private float m_ConstantMin;
            private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_ConstantMin = constant;
                m_ConstantMax = constant;
            }

            public float constant
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public float constantMin
            {
                get { return m_ConstantMin; }
                set { m_ConstantMin = value; }
            }

            public float constantMax
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            private Color m_Color;

            public MinMaxGradient(Color color)
            {
                m_Color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        [Serializable]
        public struct Burst
        {
            private float m_Time;
            private MinMaxCurve m_Count;

            public Burst(float _time, MinMaxCurve _count)
            {
                m_Time = _time;
                m_Count = _count;
            }

            public MinMaxCurve count
            {
                get { return m_Count; }
                set { m_Count = value; }
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem mSystem;

            internal MainModule(ParticleSystem system)
            {
                mSystem = system;
            }

            public float duration
            {
                get { return mSystem.mDuration; }
                set { mSystem.mDuration = value; }
            }

            public bool loop
            {
                get { return mSystem.mLoop; }
                set { mSystem.mLoop = value; }
            }

            public bool playOnAwake
            {
                get { return mSystem.mPlayOnAwake; }
                set { mSystem.mPlayOnAwake = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return mSystem.mStartLifetime; }
                set { mSystem.mStartLifetime = value; }
            }

            public MinMaxGradient startColor
            {
                get { return mSystem.mStartColor; }
                set { mSystem.mStartColor = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem mSystem;

            internal EmissionModule(ParticleSystem system)
            {
                mSystem = system;
            }

            // How many bursts a prefab's emission holds (new ones emit 30 particles at the start).
            public int burstCount
            {
                get { return mSystem.mBursts.Count; }
                set
                {
                    List<Burst> bursts = mSystem.mBursts;
                    while (bursts.Count > Math.Max(0, value))
                    {
                        bursts.RemoveAt(bursts.Count - 1);
                    }
                    while (bursts.Count < value)
                    {
                        bursts.Add(new Burst(0f, 30f));
                    }
                }
            }

            public Burst GetBurst(int index)
            {
                List<Burst> bursts = mSystem.mBursts;
                return index >= 0 && index < bursts.Count ? bursts[index] : default(Burst);
            }

            public void SetBurst(int index, Burst burst)
            {
                List<Burst> bursts = mSystem.mBursts;
                if (index >= 0 && index < bursts.Count)
                {
                    bursts[index] = burst;
                }
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem mSystem;

            internal ShapeModule(ParticleSystem system)
            {
                mSystem = system;
            }

            public Vector3 scale
            {
                get { return mSystem.mShapeScale; }
                set { mSystem.mShapeScale = value; }
            }
        }
    }
}
