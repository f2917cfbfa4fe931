// Stand-in for UnityEngine.Video.VideoPlayer: plays nothing; its events fire only when the host raises them (UnityEngine.Headless.Media).
using System;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private string mUrl = "";
        private bool mPlayOnAwake = true;
        private bool mIsLooping;
        private bool mSendFrameReadyEvents;
        private ulong mFrameCount;
        private float mFrameRate = 30f;
        [NonSerialized]
        private bool mPlaying;
        [NonSerialized]
        private bool mPaused;
        [NonSerialized]
        private bool mPrepared;
        [NonSerialized]
        private long mFrame = -1;

        [field: NonSerialized]
        public event EventHandler loopPointReached;

        [field: NonSerialized]
        public event EventHandler started;

        [field: NonSerialized]
        public event EventHandler prepareCompleted;

        [field: NonSerialized]
        public event FrameReadyEventHandler frameReady;

        [field: NonSerialized]
        public event ErrorEventHandler errorReceived;

        public string url
        {
            get { return mUrl; }
            set { mUrl = value ?? ""; }
        }

        public bool playOnAwake
        {
            get { return mPlayOnAwake; }
            set { mPlayOnAwake = value; }
        }

        public bool isLooping
        {
            get { return mIsLooping; }
            set { mIsLooping = value; }
        }

        public bool sendFrameReadyEvents
        {
            get { return mSendFrameReadyEvents; }
            set { mSendFrameReadyEvents = value; }
        }

        public ulong frameCount
        {
            get { return mFrameCount; }
        }

        public float frameRate
        {
            get { return mFrameRate; }
        }

        public double length
        {
            get { return mFrameRate > 0f ? mFrameCount / mFrameRate : 0.0; }
        }

        public long frame
        {
            get { return mFrame; }
            set { mFrame = value; }
        }

        public double time
        {
            get { return mFrame < 0 || mFrameRate <= 0f ? 0.0 : mFrame / (double)mFrameRate; }
            set { mFrame = (long)(value * mFrameRate); }
        }

        public bool isPlaying
        {
            get { return mPlaying && !mPaused; }
        }

        public bool isPaused
        {
            get { return mPaused; }
        }

        public bool isPrepared
        {
            get { return mPrepared; }
        }

        public void Prepare()
        {
            // isPrepared becomes true at once here, whereas Unity prepares in the background and
            // sets it only when preparation completes.
            mPrepared = true;
        }

        public void Play()
        {
            mPrepared = true;
            mPlaying = true;
            mPaused = false;
        }

        public void Pause()
        {
            if (mPlaying)
            {
                mPaused = true;
            }
        }

        public void Stop()
        {
            mPlaying = false;
            mPaused = false;
            mPrepared = false;
            mFrame = -1;
        }

        internal void SetClip(ulong frameCount, float frameRate)
        {
            mFrameCount = frameCount;
            mFrameRate = frameRate;
        }

        internal void RaiseStarted()
        {
            started?.Invoke(this);
        }

        internal void RaisePrepareCompleted()
        {
            prepareCompleted?.Invoke(this);
        }

        internal void RaiseFrameReady(long frameIdx)
        {
            mFrame = frameIdx;
            if (mSendFrameReadyEvents)
            {
                frameReady?.Invoke(this, frameIdx);
            }
        }

        internal void RaiseLoopPointReached()
        {
            if (!mIsLooping)
            {
                mPlaying = false;
            }
            loopPointReached?.Invoke(this);
        }

        internal void RaiseError(string message)
        {
            errorReceived?.Invoke(this, message);
        }
    }
}
