using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public static class CoroutineUtils
    {
        public static IEnumerator InvokeInRealtime(Action action, float delaySeconds)
        {
            yield return new WaitForSecondsRealtime(delaySeconds);
            action();
        }

        // Runs routine on owner and reports how it ended: onDone(null) when it finishes, onDone(exception) when it
        // (or any routine it yields) throws. Nothing is reported if the owner stops the returned coroutine first.
        public static Coroutine StartThrowingCoroutine(MonoBehaviour owner, IEnumerator routine, Action<Exception> onDone)
        {
            return owner.StartCoroutine(RunThrowing(routine, onDone));
        }

        private static IEnumerator RunThrowing(IEnumerator routine, Action<Exception> onDone)
        {
            Stack<IEnumerator> routines = new Stack<IEnumerator>();
            routines.Push(routine);

            while (routines.Count > 0)
            {
                IEnumerator top = routines.Peek();
                bool hasNext;
                object current = null;
                try
                {
                    hasNext = top.MoveNext();
                    if (hasNext)
                    {
                        current = top.Current;
                    }
                }
                catch (Exception e)
                {
                    onDone(e);
                    yield break;
                }

                if (!hasNext)
                {
                    routines.Pop();
                    continue;
                }

                // Nested routines and custom yield instructions run here, so that what they throw is caught too
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    routines.Push(nested);
                    continue;
                }

                yield return current;
            }

            onDone(null);
        }
    }
}
