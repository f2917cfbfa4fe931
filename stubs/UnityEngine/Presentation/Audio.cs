// Stand-in for UnityEngine.AudioSource, AudioClip and UnityEngine.Audio.AudioMixer/AudioMixerGroup: nothing is heard; play state and
// settings are plain state (a source plays from Play until Stop, or until a non-looping clip of known length has run out).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private int mSamples;
        private int mChannels = 1;
        private int mFrequency = 44100;

        private AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name ?? "";
            clip.mSamples = Math.Max(0, lengthSamples);
            clip.mChannels = channels;
            clip.mFrequency = frequency;
            return clip;
        }

        public float length
        {
            get { return mFrequency > 0 ? (float)mSamples / mFrequency : 0f; }
        }

        public int samples
        {
            get { return mSamples; }
        }

        public int channels
        {
            get { return mChannels; }
        }

        public int frequency
        {
            get { return mFrequency; }
        }

        public bool LoadAudioData()
        {
            return true;
        }

        public bool UnloadAudioData()
        {
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip mClip;
        private float mVolume = 1f;
        private float mPitch = 1f;
        private bool mMute;
        private bool mLoop;
        private bool mPlayOnAwake = true;
        private float mSpatialBlend;
        private float mMinDistance = 1f;
        private float mMaxDistance = 500f;
        private AudioMixerGroup mOutputAudioMixerGroup;
        [NonSerialized]
        private bool mPlaying;
        [NonSerialized]
        private bool mPaused;
        [NonSerialized]
        private float mStartTime;
        [NonSerialized]
        private float mPausedAt;

        internal override void OnEngineAwake()
        {
            if (mPlayOnAwake && mClip != null && enabled)
            {
                Play();
            }
        }

        public AudioClip clip
        {
            get { return mClip; }
            set { mClip = value; }
        }

        public float volume
        {
            get { return mVolume; }
            set { mVolume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return mPitch; }
            set { mPitch = value; }
        }

        public bool mute
        {
            get { return mMute; }
            set { mMute = value; }
        }

        public bool loop
        {
            get { return mLoop; }
            set { mLoop = value; }
        }

        public bool playOnAwake
        {
            get { return mPlayOnAwake; }
            set { mPlayOnAwake = value; }
        }

        public float spatialBlend
        {
            get { return mSpatialBlend; }
            set { mSpatialBlend = Mathf.Clamp01(value); }
        }

        public float minDistance
        {
            get { return mMinDistance; }
            set { mMinDistance = value; }
        }

        public float maxDistance
        {
            get { return mMaxDistance; }
            set { mMaxDistance = value; }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return mOutputAudioMixerGroup; }
            set { mOutputAudioMixerGroup = value; }
        }

        // Seconds into the clip (negative while a PlayDelayed delay runs), on the unscaled clock.
        private float Position
        {
            get { return ((mPaused ? mPausedAt : Time.unscaledTime) - mStartTime) * Math.Abs(mPitch); }
        }

        private bool RanOut
        {
            get { return !mLoop && mClip != null && mClip.length > 0f && Position >= mClip.length; }
        }

        public bool isPlaying
        {
            get { return mPlaying && !mPaused && !RanOut; }
        }

        public float time
        {
            get
            {
                if (!mPlaying)
                {
                    return 0f;
                }
                float p = Math.Max(0f, Position);
                float length = mClip != null ? mClip.length : 0f;
                return length > 0f ? (mLoop ? p % length : Math.Min(p, length)) : p;
            }
            set
            {
                if (mPlaying)
                {
                    float pitch = Math.Abs(mPitch) > 0f ? Math.Abs(mPitch) : 1f;
                    mStartTime = (mPaused ? mPausedAt : Time.unscaledTime) - value / pitch;
                }
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            mPlaying = true;
            mPaused = false;
            mStartTime = Time.unscaledTime + Math.Max(0f, delay);
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            mPlaying = false;
            mPaused = false;
        }

        public void Pause()
        {
            if (mPlaying && !mPaused)
            {
                mPaused = true;
                mPausedAt = Time.unscaledTime;
            }
        }

        public void UnPause()
        {
            if (mPaused)
            {
                mStartTime += Time.unscaledTime - mPausedAt;
                mPaused = false;
            }
        }

        /// <summary>
        /// Nothing happens here, where Unity creates a temporary game object with an AudioSource at
        /// the position and destroys it once the clip ends, so no such object ever appears in this
        /// stub's scene.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized]
        private Dictionary<string, float> mFloats;

        public AudioMixer()
        {
        }

        private Dictionary<string, float> Floats
        {
            get { return mFloats ??= new Dictionary<string, float>(); }
        }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Every parameter counts as exposed: the value is stored and SetFloat reports success.
        public bool SetFloat(string name, float value)
        {
            if (name == null)
            {
                return false;
            }
            Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && Floats.TryGetValue(name, out value))
            {
                return true;
            }
            value = 0f;
            return false;
        }

        public bool ClearFloat(string name)
        {
            return name != null && Floats.Remove(name);
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            // This is always an empty array, whatever subPath is given, where Unity returns the
            // mixer's groups whose path matches it.
            return new AudioMixerGroup[0];
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup()
        {
        }

        public AudioMixer audioMixer { get; set; }
    }
}
