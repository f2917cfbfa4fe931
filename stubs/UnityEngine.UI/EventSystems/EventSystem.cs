// Stand-in for UnityEngine.EventSystems.EventSystem and StandaloneInputModule: the current selection; no pointer input exists headless.
using System;
using System.Collections.Generic;
using UnityEngine;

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
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }

    public class StandaloneInputModule : UIBehaviour
    {
    }
}
