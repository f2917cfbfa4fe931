/*
 * Chooses which details widget shows the focused object. On start it subscribes to focus and
 * selection changes, starts up each widget and hides them all. On each change it shows the first
 * widget in DetailWidgets order that accepts the selected object and hides the rest. It also
 * listens for destruction of the focused object, keyed by its instance id, and hides everything
 * when that object is destroyed.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.Assertions;
using Assets.Scripts.Components;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Widgets.Details
{
    public class DetailsWidgetManager : MonoBehaviour, IGlobalEventHandler
    {
        public BaseDetailsWidget[] DetailWidgets;

        /// <summary>
        /// OnEnable runs before Start on the first enable, so this flag keeps it from refreshing
        /// before the widgets are started.
        /// </summary>
        private bool mReady;
        /// <summary>
        /// Instance id of the focused object whose destruction is being watched, or 0 before
        /// anything is focused.
        /// </summary>
        private int mFocusedInstanceId;

        private void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kSelectedFocusCharacterChanged, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kCharacterSelectChanged, gameObject);

            foreach (BaseDetailsWidget detailsWidget in DetailWidgets)
            {
                detailsWidget.OnStartup();
            }

            UpdateFocusedObjectInfo(null);
            mReady = true;
        }

        private void OnEnable()
        {
            if (mReady)
            {
                UpdateFocusedObjectInfo(Services.UI.GetSelectedObject());
            }
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            switch (eventType)
            {
                case GlobalEventType.kObjectReferenceDestroyed:
                    UpdateFocusedObjectInfo(null);
                    break;

                case GlobalEventType.kSelectedFocusCharacterChanged:
                case GlobalEventType.kCharacterSelectChanged:
                    UpdateFocusedObjectInfo(Services.UI.GetSelectedObject());
                    break;
            }
        }

        private void UpdateFocusedObjectInfo(GameObject focusedObject)
        {
            // Removes the destruction listener for the previous object before any new one is
            // added.
            if (mFocusedInstanceId != 0)
            {
                int instanceId = gameObject.GetInstanceID();
                Services.EventsManager.RemoveListener(GlobalEventType.kObjectReferenceDestroyed, instanceId, mFocusedInstanceId);
            }

            if (focusedObject == null)
            {
                foreach (BaseDetailsWidget widget in DetailWidgets)
                {
                    widget.Hide();
                    widget.gameObject.SetActive(false);
                }
            }
            else
            {
                mFocusedInstanceId = focusedObject.GetInstanceID();
                Services.EventsManager.AddListener(GlobalEventType.kObjectReferenceDestroyed, gameObject, mFocusedInstanceId);

                BaseDetailsWidget activeWidget = null;
                foreach (BaseDetailsWidget widget in DetailWidgets)
                {
                    // The array order is the priority. If a multi-character widget comes before a
                    // single one and both accept the object, only the multi-character widget
                    // shows.
                    if (activeWidget == null && widget.ValidForObject(focusedObject))
                    {
                        activeWidget = widget;
                        widget.gameObject.SetActive(true);
                        widget.ShowDetails(focusedObject);
                    }
                    else
                    {
                        widget.Hide();
                        widget.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
