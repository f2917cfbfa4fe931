using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI
{
    // Keeps the open UI elements in the order they were opened, so Escape closes the most recent one first
    // (UIService.OnEscButtonPressed).
    [DisallowMultipleComponent]
    public class EscStack : MonoBehaviour
    {
        public static EscStack sInstance;

        private List<IEscStackElement> mStack = new List<IEscStackElement>();

        private void Awake()
        {
            sInstance = this;
        }

        private void OnDestroy()
        {
            if (sInstance == this)
            {
                sInstance = null;
            }
        }

        public void Push(IEscStackElement element)
        {
            if (element == null)
            {
                return;
            }

            // Showing an element again brings it to the top.
            mStack.Remove(element);
            mStack.Add(element);
        }

        public void Remove(IEscStackElement element)
        {
            mStack.Remove(element);
        }

        public IEscStackElement GetTop()
        {
            for (int i = mStack.Count - 1; i >= 0; i--)
            {
                // Elements that are destroyed components never removed themselves.
                Object asUnityObject = mStack[i] as Object;
                if (!ReferenceEquals(asUnityObject, null) && asUnityObject == null)
                {
                    mStack.RemoveAt(i);
                    continue;
                }
                return mStack[i];
            }
            return null;
        }
    }
}
