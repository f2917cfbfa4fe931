/*
 * Extends a toggle button so that switching it on or off also expands or collapses every listed
 * object that has an IExpandable component; an object without one is reported through an error log
 * and otherwise left alone.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Widgets
{
    public class ExpandToggleButton : ToggleButton
    {
        public interface IExpandable
        {
            void Collapse();
            void Expand();
            bool IsExpanded();
        }

        public GameObject[] Expandables;

        public override void SetIsActive(bool shouldExpand)
        {
            // The base toggle state is updated first, and only then do the listed objects follow
            // it.
            base.SetIsActive(shouldExpand);
            
            foreach (var expandable in Expandables)
            {
                var expandableComponent = expandable.GetComponent<IExpandable>();
                if (expandableComponent != null)
                {
                    if (shouldExpand)
                    {
                        expandableComponent.Expand();
                    }
                    else
                    {
                        expandableComponent.Collapse();
                    }
                }
                else
                {
                    Debug.LogError($"{expandable} is being collapsed/expanded but it does not have any IExpandable component.");
                }
            }
        }
    }
}
