/*
 * Runs a UI state in which a TargetSelector picks a target in the world. StartTargetSelection
 * installs the selector, with this state's instructions used when the selector has none of its
 * own, and shows the instruction dialog. OnUpdate passes frames to the selector, and clicks go to
 * Finalize, with true for an interact click and false for a select click. A successful finalize or
 * an Esc returns to the state the selector names, or to IN_WORLD if no selector is active.
 */
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;
using Assets.Scripts.Service.Events;
using UnityEngine.EventSystems;
using Assets.Scripts.UI.StateMachine;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.StateMachine
{
    public class InTargetSelectState : BaseState, IEscStackElement
    {
        public Texture2D DefaultSelectTargetCursor = null;
        public Texture2D DefaultInvalidTargetCursor = null;
        public LocalizedString InstructionTitle = null;
        public LocalizedString InstructionDesc = null;
        public AudioClip SoundInteractionSuccess = null;

        private TargetSelector mTargetSelector = null;
        public override StateType StateType
        {
            get
            {
                return StateType.IN_TARGET_SELECT;
            }
        }

        public override void OnInitialize()
        {
        }

        protected override void OnEnter()
        {
            UIService.PushEscStack(this);
        }

        protected override void OnExit()
        {
            Services.UI.InstructionDialogInstance.Close();
            UIService.RemoveFromEscStack(this);
        }

        /// <summary>
        /// Any earlier selector is cancelled first, so only one is active at a time. The result is
        /// always true.
        /// </summary>
        public bool StartTargetSelection(TargetSelector selector)
        {
            if (mTargetSelector != null)
            {
                mTargetSelector.Cancel();
                mTargetSelector = null;
            }

            mTargetSelector = selector;
            // The state's default instructions apply only when the selector has none of its own.
            if (!mTargetSelector.InstructionsSet)
            {
                mTargetSelector.SetInstructions(InstructionTitle, InstructionDesc);
            }
            mTargetSelector.Start(DefaultSelectTargetCursor, DefaultInvalidTargetCursor);

            Services.UI.InstructionDialogInstance.SetData(mTargetSelector);
            Services.UI.InstructionDialogInstance.Show();
            return true;
        }

        /// <summary>
        /// The return state is read from the selector after Cancel and before the selector is
        /// dropped.
        /// </summary>
        public bool OnEsc()
        {
            StateType returnStateType = StateType.IN_WORLD;
            if (mTargetSelector != null)
            {
                mTargetSelector.Cancel();
                returnStateType = mTargetSelector.GetReturnToState();
                mTargetSelector = null;
            }
            Services.UI.TransitionToState(returnStateType);
            return true;
        }

        protected override void OnInteractClickDetected()
        {
            FinalizeSelector(true);
        }

        protected override void OnSelectClickDetected()
        {
            FinalizeSelector(false);
        }

        private void FinalizeSelector(bool isInteractClick)
        {
            // If Finalize returns false, the state and selector stay as they are, so the player
            // can click again.
            if (mTargetSelector != null && mTargetSelector.Finalize(isInteractClick))
            {
                StateType returnStateType = mTargetSelector.GetReturnToState();
                mTargetSelector = null;
                GlobalGameData.Instance.PlayUISound(SoundInteractionSuccess);
                Services.UI.TransitionToState(returnStateType);
            }
        }

        public override void OnUpdate()
        {
            if (mTargetSelector == null)
            {
                return;
            }

            // Over UI, the selector's cursor is cleared and it skips its update for that frame.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                mTargetSelector.ClearCursor();
                return;
            }

            mTargetSelector.Update();
        }
    }
}
