/*
 * Runs a UI state in which the player picks a citizen from the card list on behalf of an
 * ICardSelectController. On entry the list is moved into the blocking container, and on exit it
 * goes back to its original parent. SetController installs the controller, shows its instructions
 * and refreshes the cards. A selection passes through the controller and then returns to IN_WORLD.
 */
using UnityEngine;
using Assets.Scripts.UI.Widgets.Citizens;
using TMPro;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.StateMachine
{
    public class InCharacterSelectState : BaseState, IEscStackElement
    {
        public CitizensCardDisplay CitizensList = null;
        private ICardSelectController mController = null;
        private Transform mOriginalParent = null;
        public GameObject TooltipObject = null;
        public TextMeshProUGUI TooltipText = null;

        public override StateType StateType
        {
            get
            {
                return StateType.IN_CHAR_SELECT;
            }
        }

        public override void OnInitialize()
        {
            // The original parent is captured once, so OnExit can return the list there after each
            // visit.
            mOriginalParent = CitizensList.transform.parent;
        }

        protected override void OnEnter()
        {
            CitizensList.transform.SetParent(Services.UI.BlockingContainer.transform);
            Services.UI.BlockingContainer.AddDialog(this);
            UIService.PushEscStack(this);
        }

        protected override void OnExit()
        {
            // The controller is told about the exit and then dropped, so the next visit starts
            // without one.
            if (mController != null)
            {
                mController.OnExit();
                mController = null;
            }
            CitizensList.transform.SetParent(mOriginalParent);
            Services.UI.BlockingContainer.RemoveDialog(this);
            TooltipObject.SetActive(false);
            UIService.RemoveFromEscStack(this);
        }

        public override void OnUpdate()
        {
        }

        /// <summary>
        /// Expects a non-null controller, because its instruction text is read straight away.
        /// </summary>
        public void SetController(ICardSelectController controller)
        {
            mController = controller;
            TooltipText.text = controller.InstructionBodyStr;
            TooltipObject.SetActive(true);

            CitizensList.DisplayCitizens();
        }

        public bool IsSelectable(GameObject character)
        {
            // With no controller installed, every character is selectable.
            return mController == null || mController.CanSelect(character);
        }

        public void TrySelectCharacter(GameObject character)
        {
            // Without a controller the selection is ignored, but the state still closes.
            if (mController != null)
            {
                mController.OnFinalizeSelect(character);
            }
            OnEsc();
        }

        /// <summary>
        /// Always returns to IN_WORLD and refreshes the card list. The return value true marks the
        /// Esc as handled.
        /// </summary>
        public bool OnEsc()
        {
            StateType returnStateType = StateType.IN_WORLD;

            Services.UI.TransitionToState(returnStateType);
            CitizensList.DisplayCitizens();
            return true;
        }

        protected override void OnSelectClickDetected() { }
        protected override void OnInteractClickDetected() { }

        public interface ICardSelectController
        {
            bool CanSelect(GameObject target);
            void OnFinalizeSelect(GameObject target);
            void OnExit();

            string InstructionBodyStr { get; }

        }
    }
}
