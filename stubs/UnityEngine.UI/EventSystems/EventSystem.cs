// Stand-in for UnityEngine.EventSystems.EventSystem and StandaloneInputModule: the current selection, and the mouse's pointer events on
// the UI object under the pointer (UnityEngine.Headless.Devices.PointerTarget, where Unity's UI raycast would find it): enter/exit,
// down (which selects), up and click, each going up the hierarchy to the first object that handles it, as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Headless;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> sEnabled = new List<EventSystem>();

        [NonSerialized]
        private GameObject mCurrentSelected;
        [NonSerialized]
        private bool mSelectionGuard;
        [NonSerialized]
        private BaseEventData mDummyData;

        public static EventSystem current
        {
            get
            {
                sEnabled.RemoveAll(e => e == null);
                foreach (EventSystem e in sEnabled)
                {
                    if (e.isActiveAndEnabled)
                    {
                        return e;
                    }
                }
                return null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return mCurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return mSelectionGuard; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            sEnabled.Add(this);
        }

        protected override void OnDisable()
        {
            sEnabled.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (mDummyData == null)
            {
                mDummyData = new BaseEventData(this);
            }
            SetSelectedGameObject(selected, mDummyData);
        }

        // As Unity: the old selection gets OnDeselect, the new one OnSelect; selecting from inside a select handler is refused.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (mSelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            mSelectionGuard = true;
            try
            {
                if (selected == mCurrentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(mCurrentSelected, pointer, ExecuteEvents.deselectHandler);
                mCurrentSelected = selected;
                ExecuteEvents.Execute(mCurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                mSelectionGuard = false;
            }
        }

        public bool IsPointerOverGameObject()
        {
            return PointerTarget != null;
        }

        private static GameObject PointerTarget
        {
            get
            {
                GameObject target = Devices.PointerTarget;
                return target != null && target.activeInHierarchy ? target : null;
            }
        }

        private void Update()
        {
            StandaloneInputModule module = GetComponent<StandaloneInputModule>();
            if (module != null && module.isActiveAndEnabled && current == this)
            {
                module.Process(this, PointerTarget);
            }
        }
    }

    public class StandaloneInputModule : UIBehaviour
    {
        [NonSerialized]
        private GameObject mHovered;
        [NonSerialized]
        private GameObject mPressed;

        /// <summary>
        /// Only the left button is read, and only enter/exit, down, up and click are sent. Unity's
        /// StandaloneInputModule also handles the right and middle buttons, drags, the scroll wheel
        /// and the move, submit and cancel keys.
        /// </summary>
        internal void Process(EventSystem system, GameObject over)
        {
            PointerEventData data = new PointerEventData(system) { button = PointerEventData.InputButton.Left, position = Input.mousePosition };
            if (over != mHovered)
            {
                ExecuteEvents.ExecuteHierarchy(mHovered, data, ExecuteEvents.pointerExitHandler);
                mHovered = over;
                ExecuteEvents.ExecuteHierarchy(mHovered, data, ExecuteEvents.pointerEnterHandler);
            }
            if (Input.GetMouseButtonDown(0))
            {
                GameObject selectable = ExecuteEvents.GetEventHandler<ISelectHandler>(over);
                if (selectable != system.currentSelectedGameObject)
                {
                    system.SetSelectedGameObject(null, data);
                }
                GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
                mPressed = pressed != null ? pressed : ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (selectable != null)
                {
                    // The module selects on press because this stub's Selectable has no
                    // pointer-down handler, so even a non-interactable one gets selected. In
                    // Unity, Selectable.OnPointerDown selects only an interactable object.
                    system.SetSelectedGameObject(selectable, data);
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                ExecuteEvents.Execute(mPressed, data, ExecuteEvents.pointerUpHandler);
                if (mPressed != null && mPressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
                {
                    // Every click counts 1 here, whereas Unity raises clickCount for presses that
                    // follow within 0.3 seconds.
                    data.clickCount = 1;
                    ExecuteEvents.Execute(mPressed, data, ExecuteEvents.pointerClickHandler);
                }
                mPressed = null;
            }
        }
    }
}
