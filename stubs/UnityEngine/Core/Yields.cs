// Stand-in for Unity's coroutine handles and yield instructions (Coroutine, WaitForSeconds, WaitUntil, CustomYieldInstruction, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoot;
        internal readonly string mMethodName;
        internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal object mWaitingFor;
        internal int mReadyFrame;
        internal float mResumeTime;
        internal bool mDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            mOwner = owner;
            mRoot = routine;
            mMethodName = methodName;
            mStack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float mWaitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (mWaitUntil < 0f)
                {
                    mWaitUntil = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < mWaitUntil)
                {
                    return true;
                }
                mWaitUntil = -1f;
                return false;
            }
        }

        public override void Reset()
        {
            mWaitUntil = -1f;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> mPredicate;

        public WaitUntil(Func<bool> predicate)
        {
            mPredicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !mPredicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> mPredicate;

        public WaitWhile(Func<bool> predicate)
        {
            mPredicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return mPredicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int mDoneFrame;
        internal Action mOnDone;

        public bool isDone
        {
            get { return Time.frameCount >= mDoneFrame; }
        }

        public float progress
        {
            // Jumps from 0 to 1 here, while Unity reports progress in between and stops at 0.9
            // while allowSceneActivation is false.
            get { return isDone ? 1f : 0f; }
        }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// A handler added after the operation has finished is never called here, while Unity calls
        /// it at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            Action done = mOnDone;
            mOnDone = null;
            done?.Invoke();
            completed?.Invoke(this);
        }
    }
}
