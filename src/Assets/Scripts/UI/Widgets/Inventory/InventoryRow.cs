/*
 * Fills one inventory line, either from a category summary or from a single catalog item. For an
 * item, it also collects the interactions on that item that the selected character passes or sees
 * greyed out. It enables the row's button when any exist and adds a hint to the tooltip. Clicking
 * the button opens the inventory interaction menu with that list, offset from the row. The list is
 * kept on the row and rebuilt on each item update, and category updates leave it untouched.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using ModelShark;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Inventory
{
  public class InventoryRow : MonoBehaviour
  {
    public Image Icon;

    public TMPro.TextMeshProUGUI Name;

    public TMPro.TextMeshProUGUI Count;

    public TooltipTrigger Tooltip;

    public LocalizedString TooltipHasInventoryActions;

    public Button InventoryButton;

    /// <summary>
    /// This offset is added to the row's position to place the interaction menu.
    /// </summary>
    public Vector3 InteractionMenuOffset;

    public Color NormalColor;

    public Color WarningColor;

    // Cached inventory interactions
    private List<InteractionDefData> mInventoryInteractionData;

    public bool TryUpdate(InventoryPanel.CategoryData categoryData, int count)
    {
      // A zero count is shown only for categories with ShowAlways, and it is drawn in
      // WarningColor.
      if (count == 0 && !categoryData.ShowAlways)
      {
        return false;
      }
      Icon.sprite = categoryData.Icon;
      Name.text = Localization.LocalizeString(categoryData.Name);
      Count.text = count.ToString();
      Count.color = count == 0 ? WarningColor : NormalColor;
      Tooltip.SetText("TitleText", Localization.LocalizeString(categoryData.Name));
      Tooltip.SetText("BodyText", Localization.LocalizeString(categoryData.Description));
      return true;
    }

    public bool TryUpdate(CatalogInfo catalog, int count)
    {
      // Check if catalog is a valid AssetTuningDefinition
      if ((AssetTuningDefinition) catalog == (AssetTuningDefinition) null)
      {
        return false;
      }

      // Items not flagged as inventory items, or with no units, produce no row.
      if (!catalog.IsInventoryItem || count <= 0)
      {
        return false;
      }
      // This must run before the button and tooltip lines below, which read the list it fills.
      CalculatePassingInventoryInteractions(catalog);

      Icon.sprite = catalog.Icon;
      Name.text = Localization.LocalizeString(catalog.Name);
      Count.text = count.ToString();
      Count.color = NormalColor;

      if (InventoryButton != null)
      {
        InventoryButton.interactable = mInventoryInteractionData.Count > 0;
      }

      string bodyText = Localization.LocalizeString(catalog.Description);
      if (mInventoryInteractionData.Count > 0)
      {
        // When actions exist, a hint is appended to the tooltip after a blank line.
        bodyText = bodyText + "\n\n" + Localization.LocalizeString(TooltipHasInventoryActions);
      }

      Tooltip.SetText("TitleText", Localization.LocalizeString(catalog.Name));
      Tooltip.SetText("BodyText", bodyText);
      return true;
    }

    private void CalculatePassingInventoryInteractions(CatalogInfo catalog)
    {
      // Make sure our container is set up
      if (mInventoryInteractionData == null)
      {
        mInventoryInteractionData = new List<InteractionDefData>();
      }
      else
      {
        // Clearing keeps the same list object, so every click passes the same instance to the
        // menu.
        mInventoryInteractionData.Clear();
      }

      // InventoryRow doesn't have a concept of a selected object the way almost every other
      // place does, so we use the inventory item as the "target" but also pass it as explicit data
      GameObject inventoryItem = catalog.CanonicalInstance;
      // Only interactions offered by the canonical instance's provider are considered.
      InteractionProviderComponent interactionProvider = InteractionProviderComponent.GetInteractionProvider(inventoryItem);

      // Check for inventory interactions
      if (interactionProvider != null && Services.CharacterManager.HasAnyCharacterSelected())
      {
        // The actor is the selected object. The check above only ensures that some character is
        // selected.
        var actor = Services.UI.GetSelectedObject();

        if (interactionProvider.TargetInteractions != null)
        {
          foreach (InteractionAssetDefinition interaction in interactionProvider.TargetInteractions)
          {
            // If the interaction doesn't implement IInventoryInteraction, skip it
            IInventoryInteraction inventoryInteraction = interaction as IInventoryInteraction;
            if (inventoryInteraction == null)
            {
              continue;
            }

            InteractionTestResult testResult = inventoryInteraction.InventoryTest(actor, catalog);
            // Interactions that fail but have a greyed-out tooltip are kept as well, together with
            // their test result.
            if (testResult.Passed || testResult.HasGreyedOutTooltip)
            {
              InventoryDefData interactionDefData = new InventoryDefData(interaction, actor, catalog);
              interactionDefData.TestResult = testResult;

              mInventoryInteractionData.Add(interactionDefData);
            }
          }
        }
      }
    }

    public void OnButtonClick()
    {
      // Nothing opens if no item has been shown on this row yet, or if its last list was empty.
      if (mInventoryInteractionData != null && mInventoryInteractionData.Count > 0)
      {
        var inWorldStateRTSControls = Services.UI.GetCurrentState() as InWorldStateRTSControls;
        // The menu opens only in the InWorldStateRTSControls UI state. In any other state the
        // click does nothing.
        if (inWorldStateRTSControls != null)
        {
          inWorldStateRTSControls.ShowInventoryInteractionMenu(mInventoryInteractionData, transform.position + InteractionMenuOffset);
        }
      }
    }

  }
}
