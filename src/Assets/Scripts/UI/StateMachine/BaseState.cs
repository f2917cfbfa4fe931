/*
 * Base MonoBehaviour for UI states that a state machine switches between with Enter and Exit, and
 * that turns Unity OnGUI mouse events into select and interact clicks for subclasses. While the
 * state is active, each OnGUI pass stores the current event. When the pointer is not over UI, it
 * runs a small per-binding click state machine, and it then calls OnEventChanged. A click is
 * reported only when the bound button goes down and comes back up. Any other mouse event off the
 * UI in between cancels it, so a drag never counts as a click.
 */
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.StateMachine
{
    public abstract class BaseState : MonoBehaviour
    {
        // Represents the detection of this input during this frame's call to OnGUI
        protected Event mCurrentEvent;

        /// <summary>
        /// Click progress for each binding; both are reset together whenever an off-UI mouse event
        /// does not continue a click.
        /// </summary>
        private MouseClickState mInteractClickState;
        private MouseClickState mSelectClickState;

        /// <summary>
        /// NoClick holds until the bound button goes down, and DownClickDetected holds until its up
        /// event. UpClickNoDragDetected marks a reported click until the next down or other mouse
        /// event replaces it.
        /// </summary>
        protected enum MouseClickState
        {
            NoClick,
            DownClickDetected,
            UpClickNoDragDetected
        }

        public abstract void OnInitialize();
        public abstract void OnUpdate();
        public bool IsCurrentlyActive { get; private set; }

        public abstract StateType StateType { get; }

        /// <summary>
        /// Setting the flag before OnEnter lets OnGUI start processing, and clearing the stored
        /// event keeps an event from an earlier activation out of subclass code.
        /// </summary>
        public void Enter()
        {
            IsCurrentlyActive = true;
            mCurrentEvent = null;
            OnEnter();
        }

        /// <summary>
        /// After this, OnGUI ignores all input until the next Enter.
        /// </summary>
        public void Exit()
        {
            IsCurrentlyActive = false;
            mCurrentEvent = null;
            OnExit();
        }

        protected abstract void OnEnter();
        protected abstract void OnExit();
        protected abstract void OnSelectClickDetected();
        protected abstract void OnInteractClickDetected();

        /// <summary>
        /// Unity calls this for every GUI event, possibly several times per frame.
        /// </summary>
        private void OnGUI()
        {
            if (!IsCurrentlyActive)
            {
                return;
            }

            mCurrentEvent = Event.current;

            // If we are not pointing at UI
            if (mCurrentEvent.isMouse && !EventSystem.current.IsPointerOverGameObject())
            {
                // The hotkeys are stored as KeyCodes. The same offset is subtracted from each so
                // they can be compared directly with Event.button.
                int targetInteractMouseButton = (int)GlobalGameData.Options.GetKeyCode(HotKeyType.Mouse_GameplayInteract) - 323;
                int targetSelectMouseButton = (int)GlobalGameData.Options.GetKeyCode(HotKeyType.Mouse_GameplaySelect) - 323;
                int currentMouseButton = mCurrentEvent.button;

                // Early out -- they didn't press either of our mouse buttons
                if (currentMouseButton != targetInteractMouseButton &&
                    currentMouseButton != targetSelectMouseButton)
                {
                    // A mouse event from any other button cancels a half-finished click on both
                    // bindings.
                    mInteractClickState = MouseClickState.NoClick;
                    mSelectClickState = MouseClickState.NoClick;
                    return;
                }

                if (mCurrentEvent.type == EventType.MouseDown)
                {
                    // If both hotkeys are bound to the same button, both states arm here and both
                    // callbacks fire on release, interact first.
                    mInteractClickState = (currentMouseButton == targetInteractMouseButton) ?
                       MouseClickState.DownClickDetected :
                       MouseClickState.NoClick;

                    mSelectClickState = (currentMouseButton == targetSelectMouseButton) ?
                        MouseClickState.DownClickDetected :
                        MouseClickState.NoClick;
                }
                else if (mCurrentEvent.type == EventType.MouseUp)
                {
                    // Example: a down on the select button sets select to DownClickDetected and
                    // interact to NoClick. A drag event before the up resets both, so that up
                    // fires nothing.
                    if (mInteractClickState == MouseClickState.DownClickDetected &&
                        currentMouseButton == targetInteractMouseButton)
                    {
                        mInteractClickState = MouseClickState.UpClickNoDragDetected;
                        OnInteractClickDetected();
                    }

                    if (mSelectClickState == MouseClickState.DownClickDetected &&
                        currentMouseButton == targetSelectMouseButton)
                    {
                        mSelectClickState = MouseClickState.UpClickNoDragDetected;
                        OnSelectClickDetected();
                    }
                }
                else
                {
                    // Drags and other mouse events land here, which is what turns a
                    // press-drag-release into a non-click.
                    mInteractClickState = MouseClickState.NoClick;
                    mSelectClickState = MouseClickState.NoClick;
                }
            }

            // Runs for every event while active, including keyboard events and events over UI,
            // after any click callback.
            OnEventChanged();
        }

        protected virtual void OnEventChanged()
        {

        }
    }
}
