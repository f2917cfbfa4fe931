/*
 * Debug interaction that moves an object to a picked point. RunImmediate switches the UI into
 * target selection and hands it a TargetSelector built from this definition and the target. This
 * class acts as the ITargetSelectAbility, accepting every target and location.
 * SelectTargetAndFinalize sets the user's position to the chosen location.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_MoveAnywhere : ImmediateInteractionDefinition, TargetSelector.ITargetSelectAbility
    {
        public Texture2D ValidTargetCursor;

        public bool CanBeUsed(GameObject user)
        {
            return true;
        }

        public bool CanTarget(GameObject user, GameObject mouseover, Vector3 location)
        {
            return true;
        }

        public Texture2D GetInvalidTargetCursor(GameObject user)
        {
            return null;
        }

        public string GetLocalizedName(GameObject user = null)
        {
            return Localization.LocalizeString(Name);
        }

        public Texture2D GetValidTargetCursor(GameObject user)
        {
            return ValidTargetCursor;
        }

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            Services.UI.TransitionToState(StateType.IN_TARGET_SELECT);
            (Services.UI.GetCurrentState() as InTargetSelectState).StartTargetSelection(new TargetSelector(this, target));
        }

        public void SelectTargetAndFinalize(GameObject user, GameObject target, Vector3 location)
        {
            user.transform.position = location;
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            // Offered only for objects without a RoutingComponent.
            return target.GetComponent<RoutingComponent>() == null;
        }
    }
}
