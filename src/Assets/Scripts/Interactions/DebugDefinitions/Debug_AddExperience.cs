/*
 * Debug interaction that asks for an amount of experience in an input dialog and adds it to a
 * character's profession. RunImmediate opens the dialog with a controller that holds a
 * GameObjectRef to the target. When the dialog is accepted, the controller parses the text and, if
 * the character still resolves, calls AddFlatExperience. Test limits the interaction to characters
 * whose profession can earn experience.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_AddExperience : ImmediateInteractionDefinition
    {
        private class AddExperienceInputController : InputDialog.InputController
        {
            /// <summary>
            /// Get is checked for null before use, so a character that is gone by the time the
            /// dialog is accepted is skipped.
            /// </summary>
            private GameObjectRef mActorRef;

            public AddExperienceInputController(GameObject actor)
            {
                mActorRef = new GameObjectRef(actor);
            }

            public bool AllowCancel()
            {
                return true;
            }

            public string GetAcceptButtonText(string defaultText)
            {
                return "Add";
            }

            public string GetDescription()
            {
                return "Input amount of experience";
            }

            public string GetInitialText()
            {
                return "0";
            }

            public string GetTitle()
            {
                return "Add Experience";
            }

            public void OnButtonClicked(InputDialog dialog, bool accepted)
            {
                if (accepted)
                {
                    int amount = 0;
                    // Text that doesn't parse as an int, such as "12a" or an empty field, adds
                    // nothing. Negative values like "-5" do parse and are passed on as they are.
                    if (int.TryParse(dialog.InputTextField.text, out amount))
                    {
                        GameObject actor = mActorRef.Get();
                        if (actor != null)
                        {
                            ProfessionComponent profession = actor.GetComponent<CharacterInstanceComponent>().Profession;
                            profession.AddFlatExperience(amount);
                        }
                    }
                }
            }
        }

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            // The target, not the actor, is the character that receives the experience.
            Services.UI.DialogManager.ShowInputDialog(new AddExperienceInputController(target));
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            CharacterInstanceComponent instance = target.GetComponent<CharacterInstanceComponent>();
            if (instance == null)
            {
                return false;
            }

            if (!instance.Profession.CanEarnExperience())
            {
                return false;
            }

            return true;
        }
    }
}
