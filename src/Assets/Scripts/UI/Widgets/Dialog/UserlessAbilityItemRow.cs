/*
 * Fills one row of an ability list. SetData casts the tag to a UserlessAbility, works out the
 * locked and grayed state, and fills the profession icon and cost slots. Cost slots are filled in
 * order, catalog costs first and then item-type costs, and unused slots are hidden. Hovering hides
 * the new-item marker, records the ability as viewed with the town service, and tells the owning
 * dialog.
 */
using Assets.Scripts;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  /// <summary>
  /// Displays an ability with its profession, its costs and whether it is new or locked.
  /// </summary>
  public class UserlessAbilityItemRow : ItemDialogRow, IPointerEnterHandler, IPointerExitHandler
  {
    public Image[] CostImages;
    public TextMeshProUGUI[] CostTexts;
    public Image LinkedProfessionImage;
    public TextMeshProUGUI TimeToBuild;
    public Image TimeToBuildImage;    
    public GameObject LockedIcon;
    public GameObject NewItemIcon;

    public Color IconDisabledColor = Color.grey;

    /// <summary>
    /// Set by SetData. OnPointerEnter reads its AssetPath, so SetData must run before the row is
    /// hovered.
    /// </summary>
    protected UserlessAbility mTag;

    public override void SetData(Sprite icon, Color color, string name, string description,
      string count, object tag, InteractionType interactionState)
    {
      mTag = (UserlessAbility) tag;
      // The lock icon follows the state the caller passed in, before the CanBeUsed check below can
      // override it.
      LockedIcon.SetActive(interactionState == InteractionType.Disabled);

      // Gray icon when the player cannot use it at all.
      if (!mTag.CanBeUsed(null))
      {
        // An unusable ability is forced to Disabled even if the caller passed Interactable. The
        // else branch resets color and material, so each call reflects the current state.
        interactionState = InteractionType.Disabled;
        Icon.color = IconDisabledColor;
        Icon.material = GlobalGameData.Tuning.UIGrayscaleMaterial;
      }
      else
      {
        Icon.color = Color.white;
        Icon.material = null;
      }

      // The base receives the interaction state as it may have been changed above.
      base.SetData(icon, color, name, description, count, tag, interactionState);

      // Check new item icon.
      bool isNew = Services.Town.IsAbilityNew(mTag.AssetPath);
      NewItemIcon.SetActive(isNew);

      // The profession and cost display only runs when cost slots are assigned. CostTexts is
      // indexed alongside CostImages, so it needs at least as many entries.
      if (CostImages != null && CostImages.Length > 0)
      {
        LinkedProfessionImage.sprite = null;

        // Get the representative icon for the ability's profession.
        if (mTag.ProfRequirements != null)
        {
          // The loop does not stop at the first match, so the last non-Architect requirement
          // decides the icon. For requirements [Miner, Architect, Smith], Smith's icon is shown.
          // If only Architect is required, the sprite stays null and the image is disabled.
          foreach (ProfessionRequirement requirement in mTag.ProfRequirements)
          {
            // We don't show the Architect skill because its icon looks a little odd.
            if (requirement.ProfType != ProfessionType.Architect)
            {
              ProfessionAssetDefinition profDef = ProfessionAssetDefinition.GetMainProfessionDef(requirement.ProfType);
              LinkedProfessionImage.sprite = profDef != null ? profDef.Icon : null;
            }
          }
        }

        LinkedProfessionImage.enabled = LinkedProfessionImage.sprite != null;

        // Hook up the costs to the cost images
        AbilityCostTuning cost = mTag.Cost;

        // first. display item costs.
        int costImageIndex = 0;
        if (cost.CatalogCosts != null)
        {
          foreach (CatalogDataIntPair catalogCost in cost.CatalogCosts)
          {
            // Costs beyond the slot count are dropped. With 3 slots, 2 catalog costs and 2 item
            // costs, only the first item cost is shown.
            if (costImageIndex >= CostImages.Length)
              break;

            CatalogInfo catalogItem = catalogCost.CatalogInfo;
            int numInInventory = Services.InventoryManager.GetCount(catalogItem);

            Image costImage = CostImages[costImageIndex];
            costImage.enabled = true;
            costImage.sprite = catalogItem.Icon;

            TooltipTrigger tooltip = costImage.GetComponent<TooltipTrigger>();
            if (tooltip != null)
            {
              tooltip.SetText("TitleText", Localization.LocalizeString(catalogItem.Name));
              tooltip.SetText("BodyText", Localization.LocalizeString(catalogItem.Description));
            }

            CostTexts[costImageIndex].enabled = true;
            // A shortfall shows the amount in red. For a cost of 5 with 3 in the inventory, the
            // text is a red "5".
            CostTexts[costImageIndex].text = numInInventory < catalogCost.Value ? "<color=#FF6F6F>" + catalogCost.Value.ToString() + "</color>" : catalogCost.Value.ToString();
            costImageIndex++;
          }
        }

        // next, display canonical costs.
        if (cost.ItemCosts != null)
        {
          foreach (ItemCountPair catalogCost in cost.ItemCosts)
          {
            if (costImageIndex >= CostImages.Length)
              break;

            // An item-type cost uses that type's representative catalog entry for its icon and
            // tooltip, and counts everything of that type in the inventory.
            CatalogInfo catalogItem = CatalogInfo.GetRepresentativeInventoryItem(catalogCost.ItemType);
            int numInInventory = Services.InventoryManager.GetCount(catalogCost.ItemType);

            Image costImage = CostImages[costImageIndex];
            costImage.enabled = true;
            costImage.sprite = catalogItem.Icon;

            TooltipTrigger tooltip = costImage.GetComponent<TooltipTrigger>();
            if (tooltip != null)
            {
              tooltip.SetText("TitleText", Localization.LocalizeString(catalogItem.Name));
              tooltip.SetText("BodyText", Localization.LocalizeString(catalogItem.Description));
            }

            CostTexts[costImageIndex].enabled = true;
            // The same shortfall check as for catalog costs, but with a different, darker color
            // tag.
            CostTexts[costImageIndex].text = numInInventory < catalogCost.Count ? "<color=#800000ff>" + catalogCost.Count.ToString() + "</color>" : catalogCost.Count.ToString();
            costImageIndex++;
          }
        }

        // Slots left after all costs are placed are hidden, so no earlier cost stays on screen.
        for (int i = costImageIndex; i < CostImages.Length; i++)
        {
          CostImages[i].enabled = false;
          CostTexts[i].enabled = false;
        }
      }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      NewItemIcon.SetActive(false);
      // The marker is hidden at once, without running SetData again.
      Services.Town.MarkAbilityViewed(mTag.AssetPath);

      // Let the dialog know this row is hovered.
      if (mDialog != null)
      {
        mDialog.OnItemMouseOver(this);
      }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      // Return to normal text.
      if (mDialog != null)
      {
        // Passing null tells the dialog that no row is hovered any more.
        mDialog.OnItemMouseOver(null);
      }
    }
  }
}
