// Part of the UnityEngine stand-in: Unity's coroutine scheduler and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Headless
{
    internal static class Scheduler
    {
        private static readonly List<Coroutine> sRunning = new List<Coroutine>();
        private static readonly List<InvokeTimer> sTimers = new List<InvokeTimer>();

        private sealed class InvokeTimer
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
            public bool Cancelled;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner != null ? owner.name : "null") + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, methodName);
            sRunning.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co != null && ReferenceEquals(co.mOwner, owner))
            {
                co.mDone = true;
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in sRunning)
            {
                if (ReferenceEquals(co.mOwner, owner) && ReferenceEquals(co.mRoot, routine))
                {
                    co.mDone = true;
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in sRunning)
            {
                if (ReferenceEquals(co.mOwner, owner) && co.mMethodName == methodName)
                {
                    co.mDone = true;
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in sRunning)
            {
                if (ReferenceEquals(co.mOwner, owner))
                {
                    co.mDone = true;
                }
            }
        }

        internal static void StopAllOn(GameObject go)
        {
            foreach (Coroutine co in sRunning)
            {
                if (ReferenceEquals(co.mOwner.mGameObject, go))
                {
                    co.mDone = true;
                }
            }
        }

        // Resumes every coroutine whose wait is over; a finished nested routine hands on to its parent in the same frame.
        internal static void RunCoroutines()
        {
            foreach (Coroutine co in sRunning.ToArray())
            {
                if (!co.mDone && IsReady(co))
                {
                    Step(co);
                }
            }
            sRunning.RemoveAll(c => c.mDone);
        }

        private static bool IsReady(Coroutine co)
        {
            if (co.mReadyFrame > Time.frameCount)
            {
                return false;
            }
            object wait = co.mWaitingFor;
            if (wait is WaitForSeconds ws)
            {
                return Time.time >= co.mResumeTime;
            }
            if (wait is Coroutine other)
            {
                return other.mDone;
            }
            if (wait is AsyncOperation op)
            {
                return op.isDone;
            }
            // A custom yield instruction is asked from the next frame on, every frame until it stops waiting.
            if (wait is CustomYieldInstruction custom)
            {
                return !custom.keepWaiting;
            }
            return true;
        }

        private static void Step(Coroutine co)
        {
            co.mWaitingFor = null;
            while (!co.mDone)
            {
                IEnumerator top = co.mStack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.mOwner);
                    co.mDone = true;
                    return;
                }
                if (co.mDone)
                {
                    return;
                }
                if (!more)
                {
                    co.mStack.Pop();
                    if (co.mStack.Count == 0)
                    {
                        co.mDone = true;
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    co.mStack.Push(nested);
                    continue;
                }
                co.mWaitingFor = current;
                co.mReadyFrame = Time.frameCount + 1;
                if (current is WaitForSeconds ws)
                {
                    co.mResumeTime = Time.time + ws.mSeconds;
                }
                else if (current is Coroutine || current is AsyncOperation)
                {
                    co.mReadyFrame = Time.frameCount;
                }
                return;
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            sTimers.Add(new InvokeTimer { Owner = owner, Method = method, Due = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeTimer t in sTimers)
            {
                if (ReferenceEquals(t.Owner, owner) && (method == null || t.Method == method))
                {
                    t.Cancelled = true;
                }
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return sTimers.Exists(t => !t.Cancelled && ReferenceEquals(t.Owner, owner) && t.Method == method);
        }

        internal static void RunInvokes()
        {
            foreach (InvokeTimer t in sTimers.ToArray())
            {
                if (t.Cancelled || Time.time < t.Due)
                {
                    continue;
                }
                if (t.Owner == null)
                {
                    t.Cancelled = true;
                    continue;
                }
                Messages.Send(t.Owner, t.Method);
                if (t.Repeat > 0f)
                {
                    t.Due += t.Repeat;
                }
                else
                {
                    t.Cancelled = true;
                }
            }
            sTimers.RemoveAll(t => t.Cancelled);
        }

        internal static void Clear()
        {
            sRunning.Clear();
            sTimers.Clear();
        }
    }
}
