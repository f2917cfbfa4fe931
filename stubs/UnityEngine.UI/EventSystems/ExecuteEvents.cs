// Stand-in for UnityEngine.EventSystems.ExecuteEvents: sends an event to every active, enabled handler component of a GameObject.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        private static readonly EventFunction<IPointerClickHandler> sPointerClick = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerEnterHandler> sPointerEnter = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerExitHandler> sPointerExit = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerDownHandler> sPointerDown = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerUpHandler> sPointerUp = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<ISelectHandler> sSelect = (h, d) => h.OnSelect(d);
        private static readonly EventFunction<IDeselectHandler> sDeselect = (h, d) => h.OnDeselect(d);

        public static EventFunction<IPointerClickHandler> pointerClickHandler
        {
            get { return sPointerClick; }
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler
        {
            get { return sPointerEnter; }
        }

        public static EventFunction<IPointerExitHandler> pointerExitHandler
        {
            get { return sPointerExit; }
        }

        public static EventFunction<IPointerDownHandler> pointerDownHandler
        {
            get { return sPointerDown; }
        }

        public static EventFunction<IPointerUpHandler> pointerUpHandler
        {
            get { return sPointerUp; }
        }

        public static EventFunction<ISelectHandler> selectHandler
        {
            get { return sSelect; }
        }

        public static EventFunction<IDeselectHandler> deselectHandler
        {
            get { return sDeselect; }
        }

        private static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data != null && !(data is T))
            {
                throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data.GetType(), typeof(T)));
            }
            return data as T;
        }

        // The handlers are collected first, then called in component order; a throwing handler is logged and the rest still run.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = new List<T>();
            GetEventList(target, handlers);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        // The event goes to the first object from target up its parents that handles it; that object is returned.
        public static GameObject ExecuteHierarchy<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(target);
            if (handler != null)
            {
                Execute(handler, eventData, functor);
            }
            return handler;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            List<T> handlers = new List<T>();
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                GetEventList(t.gameObject, handlers);
                if (handlers.Count > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static void GetEventList<T>(GameObject go, List<T> results) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            foreach (T handler in go.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled)
                {
                    continue;
                }
                results.Add(handler);
            }
        }
    }
}
