/*
 * Shows one crafting queue entry: the recipe's icon, the number of items still to be produced and
 * a tooltip with the recipe's name and description. Its cancel button sends that entry's id to the
 * crafting service.
 */
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.CraftingManager;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    /// <summary>
    /// One row in the Crafting Queue. Shows the output item in the result slot
    /// and displays the amount with repeats.
    /// </summary>
    [DisallowMultipleComponent]
    public class CraftQueueRow : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI CountText;
        public Button CancelButton;

        public Image BackgroundImage;
        public GameObject BeingWorkedOnOverlay;
        public TooltipTrigger Tooltip;

        /// <summary>
        /// Set by SetData; the initial -1 means no entry is bound, so cancelling does nothing.
        /// </summary>
        private int mCraftItemId = -1;

        private void Awake()
        {
            CancelButton.onClick.AddListener(OnCancel);
        }

        public void SetData(CraftQueueItem request)
        {
            CraftRecipeAbility ability = request.RecipeRef.GetTuning<CraftRecipeAbility>();
            // result
            Icon.sprite = ability.Icon;
            // remaining repeats
            int count = request.RequestedRepeats - request.CompletedRepeats;
            // Shows remaining repeats times items per craft: 5 repeats requested, 2 completed and
            // 2 items per craft gives 3 × 2 = "6".
            if (CountText != null)
            {
                CountText.text = (count * ability.ProducedCount).ToString();
            }

            Tooltip.SetText("TitleText", ability.GetLocalizedName());
            Tooltip.SetText("BodyText", ability.GetLocalizedDescription());
            // The overlay marks entries that at least one worker is currently crafting.
            BeingWorkedOnOverlay.SetActive(request.BeingWorkedOnCount > 0);
            mCraftItemId = request.Id;
        }

        private void OnCancel()
        {
            // Only positive ids are sent to the crafting service.
            if (mCraftItemId > 0)
            {
                Services.Crafting.CancelCraft(mCraftItemId);
            }
        }
    }
}
