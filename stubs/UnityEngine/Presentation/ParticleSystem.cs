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
        private MinMaxCurve mStartSpeed = new MinMaxCurve(5f);
        private MinMaxCurve mStartSize = new MinMaxCurve(1f);
        private MinMaxCurve mStartDelay = new MinMaxCurve(0f);
        private MinMaxGradient mStartColor = new MinMaxGradient(Color.white);
        private float mSimulationSpeed = 1f;
        private int mMaxParticles = 1000;
        private bool mEmissionEnabled = true;
        private MinMaxCurve mRateOverTime = new MinMaxCurve(10f);
        private List<Burst> mBursts = new List<Burst>();
        private bool mShapeEnabled = true;
        private Vector3 mShapeScale = Vector3.one;
        private Vector3 mShapePosition = Vector3.zero;
        private Vector3 mShapeRotation = Vector3.zero;
        private float mShapeRadius = 1f;
        [NonSerialized]
        private bool mStarted;
        [NonSerialized]
        private bool mPaused;
        [NonSerialized]
        private float mStartTime;
        [NonSerialized]
        private float mPausedAt;
        [NonSerialized]
        private float mStopElapsed = float.PositiveInfinity;

        internal override void OnEngineAwake()
        {
            if (mPlayOnAwake)
            {
                PlaySelf();
            }
        }

        private float Elapsed
        {
            get { return (mPaused ? mPausedAt : Time.time) - mStartTime; }
        }

        private float EmissionEnd
        {
            get { return mLoop ? mStopElapsed : Math.Min(mStopElapsed, mDuration); }
        }

        private bool AliveSelf
        {
            get { return mStarted && Elapsed < EmissionEnd + mStartLifetime.constantMax; }
        }

        public bool isPlaying
        {
            get { return AliveSelf && !mPaused; }
        }

        public bool isPaused
        {
            get { return mPaused; }
        }

        public bool isStopped
        {
            get { return !isPlaying && !mPaused; }
        }

        public bool isEmitting
        {
            get { return mStarted && !mPaused && Elapsed < EmissionEnd; }
        }

        public float time
        {
            get
            {
                if (!mStarted)
                {
                    return 0f;
                }
                float t = Elapsed;
                return mLoop && mDuration > 0f ? t % mDuration : Math.Min(t, mDuration);
            }
        }

        public int particleCount
        {
            get { return 0; }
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
            if (mPaused)
            {
                mStartTime += Time.time - mPausedAt;
                mPaused = false;
                return;
            }
            if (isEmitting)
            {
                return;
            }
            mStarted = true;
            mStartTime = Time.time;
            mStopElapsed = float.PositiveInfinity;
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.PlaySelf();
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.mStarted)
                {
                    float elapsed = ps.Elapsed;
                    if (ps.mPaused)
                    {
                        ps.mStartTime = Time.time - elapsed;
                        ps.mPaused = false;
                    }
                    ps.mStopElapsed = Math.Min(ps.mStopElapsed, elapsed);
                }
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.mStarted && !ps.mPaused)
                {
                    ps.mPausedAt = Time.time;
                    ps.mPaused = true;
                }
            }
        }

        // Removes the particles: a system that no longer emits is dead at once.
        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (!ps.isEmitting && !ps.mPaused)
                {
                    ps.mStarted = false;
                }
            }
        }

        public void Emit(int count)
        {
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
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
            private float m_CurveMultiplier;

            public MinMaxCurve(float constant)
            {
                m_ConstantMin = constant;
                m_ConstantMax = constant;
                m_CurveMultiplier = 1f;
            }

            public MinMaxCurve(float min, float max)
            {
                m_ConstantMin = min;
                m_ConstantMax = max;
                m_CurveMultiplier = 1f;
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

            public float curveMultiplier
            {
                get { return m_CurveMultiplier; }
                set { m_CurveMultiplier = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            private Color m_ColorMin;
            private Color m_ColorMax;

            public MinMaxGradient(Color color)
            {
                m_ColorMin = color;
                m_ColorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_ColorMin = min;
                m_ColorMax = max;
            }

            public Color color
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public Color colorMin
            {
                get { return m_ColorMin; }
                set { m_ColorMin = value; }
            }

            public Color colorMax
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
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
            private int m_CycleCount;
            private float m_RepeatInterval;
            private float m_Probability;

            public Burst(float _time, short _count) : this(_time, new MinMaxCurve(_count))
            {
            }

            public Burst(float _time, short _minCount, short _maxCount) : this(_time, new MinMaxCurve(_minCount, _maxCount))
            {
            }

            public Burst(float _time, MinMaxCurve _count)
            {
                m_Time = _time;
                m_Count = _count;
                m_CycleCount = 1;
                m_RepeatInterval = 0.01f;
                m_Probability = 1f;
            }

            public float time
            {
                get { return m_Time; }
                set { m_Time = value; }
            }

            public MinMaxCurve count
            {
                get { return m_Count; }
                set { m_Count = value; }
            }

            public short minCount
            {
                get { return (short)m_Count.constantMin; }
                set { m_Count.constantMin = value; }
            }

            public short maxCount
            {
                get { return (short)m_Count.constantMax; }
                set { m_Count.constantMax = value; }
            }

            public int cycleCount
            {
                get { return m_CycleCount; }
                set { m_CycleCount = value; }
            }

            public float repeatInterval
            {
                get { return m_RepeatInterval; }
                set { m_RepeatInterval = value; }
            }

            public float probability
            {
                get { return m_Probability; }
                set { m_Probability = value; }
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

            public MinMaxCurve startSpeed
            {
                get { return mSystem.mStartSpeed; }
                set { mSystem.mStartSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return mSystem.mStartSize; }
                set { mSystem.mStartSize = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return mSystem.mStartDelay; }
                set { mSystem.mStartDelay = value; }
            }

            public MinMaxGradient startColor
            {
                get { return mSystem.mStartColor; }
                set { mSystem.mStartColor = value; }
            }

            public float simulationSpeed
            {
                get { return mSystem.mSimulationSpeed; }
                set { mSystem.mSimulationSpeed = value; }
            }

            public int maxParticles
            {
                get { return mSystem.mMaxParticles; }
                set { mSystem.mMaxParticles = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem mSystem;

            internal EmissionModule(ParticleSystem system)
            {
                mSystem = system;
            }

            public bool enabled
            {
                get { return mSystem.mEmissionEnabled; }
                set { mSystem.mEmissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return mSystem.mRateOverTime; }
                set { mSystem.mRateOverTime = value; }
            }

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
                        bursts.Add(new Burst(0f, 30));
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

            public int GetBursts(Burst[] bursts)
            {
                if (bursts == null)
                {
                    return 0;
                }
                int n = Math.Min(bursts.Length, mSystem.mBursts.Count);
                mSystem.mBursts.CopyTo(0, bursts, 0, n);
                return n;
            }

            public void SetBursts(Burst[] bursts)
            {
                SetBursts(bursts, bursts != null ? bursts.Length : 0);
            }

            public void SetBursts(Burst[] bursts, int size)
            {
                mSystem.mBursts.Clear();
                for (int i = 0; bursts != null && i < size && i < bursts.Length; i++)
                {
                    mSystem.mBursts.Add(bursts[i]);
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

            public bool enabled
            {
                get { return mSystem.mShapeEnabled; }
                set { mSystem.mShapeEnabled = value; }
            }

            public Vector3 scale
            {
                get { return mSystem.mShapeScale; }
                set { mSystem.mShapeScale = value; }
            }

            public Vector3 position
            {
                get { return mSystem.mShapePosition; }
                set { mSystem.mShapePosition = value; }
            }

            public Vector3 rotation
            {
                get { return mSystem.mShapeRotation; }
                set { mSystem.mShapeRotation = value; }
            }

            public float radius
            {
                get { return mSystem.mShapeRadius; }
                set { mSystem.mShapeRadius = value; }
            }
        }
    }
}
