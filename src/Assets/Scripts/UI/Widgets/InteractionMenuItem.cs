/*
 * One reusable entry of an interaction menu. SetInteraction fills and shows it from an
 * InteractionDefData. OnClick forwards that data to the InteractionMenuWidget found among its
 * parents in Awake. Deactivate hides the entry and clears its state so it can be reused.
 */
using Assets.Scripts.Components.Autonomy;
using TMPro;
using ModelShark;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    public class InteractionMenuItem : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI Label;
        public Button Button;
        public TooltipTrigger TooltipTrigger;
        private InteractionDefData mDefData;
        private InteractionMenuWidget mMenu;

        private void Awake()
        {
            mMenu = GetComponentInParent<InteractionMenuWidget>();
        }

        public void SetInteraction(InteractionDefData defData)
        {
            mDefData = defData;
            Label.text = mDefData.Def.GetLocalizedName(defData.Data);
            
            var sprite = mDefData.Def.GetIcon(defData.Data);
            // A null sprite leaves Icon unchanged, so an entry reused after Deactivate keeps its
            // icon hidden.
            if (sprite != null)
            {   
                Icon.sprite = sprite;
                Icon.enabled = true;
            }

            // Check if interaction can't be used and apply tooltip explaining why
            if (defData.TestResult != null && 
                defData.TestResult.GreyedOutTooltip != null)
            {
                // A greyed-out test result disables the button and shows the reason in the
                // tooltip; otherwise the tooltip is turned off.
                Button.interactable = false;
                TooltipTrigger.enabled = true;
                TooltipTrigger.SetText("BodyText", defData.TestResult.GetGreyedOutTooltip());
            }
            else
            {
                Button.interactable = true;
                TooltipTrigger.enabled = false;
            }

            gameObject.SetActive(true);
        }

        public void OnClick()
        {
            // Clicks after Deactivate are ignored because Deactivate clears mDefData.
            if (mDefData != null)
                mMenu.OnInteractionSelected(mDefData);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
            mDefData = null;
            Icon.sprite = null;
            Icon.enabled = false;
            Label.text = string.Empty;
            TooltipTrigger.enabled = false;
        }
    }
}
