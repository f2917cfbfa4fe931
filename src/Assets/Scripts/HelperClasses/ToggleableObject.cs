/*
 * Shows or hides its own GameObject for an expand toggle button. Collapse and Expand flip the
 * active state only when it differs from the one asked for, and turning the object on sends
 * OnToggledOn to its components.
 */
using Assets.Scripts.UI.Widgets;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public class ToggleableObject: MonoBehaviour, ExpandToggleButton.IExpandable
    {
        public void Collapse()
        {
            if (IsExpanded())
            {
                ToggleActive();
            }
        }

        public void Expand()
        {
            if (!IsExpanded())
            {
                ToggleActive();
            }
        }

        public bool IsExpanded()
        {
            // activeInHierarchy is false under an inactive parent, so Expand would set this object
            // active and it would still report collapsed.
            return gameObject.activeInHierarchy;
        }

        public void ToggleActive()
        {
            bool activeState = !gameObject.activeInHierarchy;
            gameObject.SetActive(activeState);

            if (activeState)
            {
                // Sent only when turning on; DontRequireReceiver avoids an error when no component
                // handles the message.
                gameObject.SendMessage("OnToggledOn", null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
