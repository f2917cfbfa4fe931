/*
 * Fills one character card from a SimpleCharacterDescription and handles its select, accept and
 * more-info buttons. DisplayCharacter must run first: it stores the description and the owning
 * AddNewCharacterDialog, which the button handlers read. It then fills the name, profession,
 * stats, thumbnail and traits, and finishes with UpdateDisplay and SetSelected(false).
 * UpdateDisplay refreshes only what depends on the town and the gold count, so it can run again
 * without redrawing the character. Unlocking extra info spends gold and records the unlock on the
 * description itself.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Citizens;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Assets.Scripts.UI.Widgets
{
  public class SimpleCharacterDefinitionPanel : MonoBehaviour
  {
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Requirements;
    public Image SelectBG;
    public Button AcceptButton;
    public Image ProfessionIcon;
    public GameObject ProfessionInfoContainer;
    public Sprite SelectedBG;
    public Sprite UnselectedBG;
    public TooltipTrigger Tooltip;
    public GameObject NewIndicator;
    public SingleStatDisplay[] StatDisplays;
    public Image[] TraitIcons;
    public bool ForceShowMoreInfo = false;
    public Button MoreInfoButton;
    public GameObject MoreInfoPanel;
    public int MoreInfoGoldCost = 1;
    public Image Thumbnail;

    private SimpleCharacterDescription mCharacterDef;
    private AddNewCharacterDialog mDialog;

    /// <summary>
    /// Returns 0 until DisplayCharacter has stored a description, so callers get 0 instead of a
    /// null dereference.
    /// </summary>
    public int PremadeId
    {
      get
      {
        return mCharacterDef != null ? mCharacterDef.PremadeId : 0;
      }
    }

    /// <summary>
    /// The listener is added once per widget, so displaying other characters on the same card does
    /// not stack click handlers.
    /// </summary>
    void Start()
    {
      if (MoreInfoButton != null)
      {
        MoreInfoButton.onClick.AddListener(OnMoreInfoClicked);
      }
    }

    public void SetSelected(bool isSelected)
    {
      if (SelectBG != null)
      {
        SelectBG.sprite = isSelected?SelectedBG:UnselectedBG;
      }
    }

    public void OnSelectButtonClicked()
    {
      mDialog.SetSelectedPremadeId(PremadeId);
    }

    private void OnMoreInfoClicked()
    {
      // The ExtraInfoVisible check stops a second charge for an already unlocked card; when
      // RemoveItemType returns false, neither the flag nor the panels change.
      if (MoreInfoPanel != null && !mCharacterDef.ExtraInfoVisible)
      {
        if (Services.InventoryManager.RemoveItemType(InventoryItemType.GOLD, MoreInfoGoldCost))
        {
          // Kept on the description, not the widget, so a later DisplayCharacter of this same
          // description shows the panel again without another charge.
          mCharacterDef.ExtraInfoVisible = true;
          MoreInfoPanel.SetActive(true);
          MoreInfoButton.gameObject.SetActive(false);
        }
      }
    }

    public void UpdateDisplay()
    {
      // Stays null when there is no AcceptButton, which leaves the tooltip below disabled.
      string errorMessage = null;
      if (AcceptButton != null)
      {
        AcceptButton.interactable = Services.Town.CanTownAcceptApplicants(out errorMessage);
      }

      if (Tooltip != null)
      {
        Tooltip.enabled = !string.IsNullOrEmpty(errorMessage);
        if (Tooltip.enabled)
        {
          Tooltip.SetText ("BodyText", errorMessage);
        }
      }

      if (MoreInfoButton != null)
      {
        int goldCount = Services.InventoryManager.GetCount(InventoryItemType.GOLD);
        // E.g. a cost of 1 with 0 gold makes the button non-interactable and enables its tooltip;
        // with 1 gold or more the tooltip is turned off. The button must carry a TooltipTrigger
        // component.
        MoreInfoButton.interactable = goldCount >= MoreInfoGoldCost;

        TooltipTrigger moreInfoTrigger = MoreInfoButton.GetComponent<TooltipTrigger>();
        moreInfoTrigger.enabled = !MoreInfoButton.interactable;
      }
    }

    public void AcceptApplicant()
    {
      if (Services.Town.AcceptTownApplicant(PremadeId))
      {
        GlobalGameData.Instance.PlayUISound(GlobalGameData.Tuning.ShopSuccessSound);
      }
    }

    public void DisplayCharacter(AddNewCharacterDialog dialog, SimpleCharacterDescription character, bool isNew = false)
    {
      mCharacterDef = character;
      mDialog = dialog;

      Name.text = mCharacterDef.FullName;

      ProfessionAssetDefinition profDef = ProfessionAssetDefinition.GetMainProfessionDef(mCharacterDef.InitialProfession);
      if (profDef != null)
      {
        Description.text = Localization.LocalizeString(profDef.Name);
        ProfessionIcon.sprite = profDef.Icon;
      }
      else
      {
        // Without a main profession definition the card shows the literal Villager text, and the
        // null sprite then hides the icon and its container.
        Description.text = "Villager";
        ProfessionIcon.sprite = null;
      }
      Color c = GlobalGameData.Tuning.GetRarityColor(character.CharRarity);
      Description.color = c;

      ProfessionIcon.enabled = ProfessionIcon.sprite != null;

      if (ProfessionInfoContainer != null)
      {
        ProfessionInfoContainer.SetActive(ProfessionIcon.enabled);
      }

      if (NewIndicator != null)
      {
        NewIndicator.SetActive(isNew);
      }

      FactionManager.FactionType faction = character.DefaultFaction;

      // Setup stats
      for (int i = 0; i < mCharacterDef.Stats.Length; ++i)
      {
        // Each slot's stat type comes from the faction's predefined order, so Stats[i] is labelled
        // by that faction's stat at index i; StatDisplays needs at least as many entries as Stats.
        StatType stat = Services.CharacterManager.GetPredefinedStatAtIndex(faction, i);
        StatDisplays[i].SetStatType(stat);
        StatDisplays[i].ForceUpdateValue(mCharacterDef.Stats[i]);
      }

      if (MoreInfoPanel != null)
      {
        // ForceShowMoreInfo reveals the panel without charging any gold.
        bool showMoreInfo = character.ExtraInfoVisible || ForceShowMoreInfo;

        MoreInfoPanel.SetActive(showMoreInfo);
        MoreInfoButton.gameObject.SetActive(!showMoreInfo);

        // E.g. premade id 12 loads Thumbnails/thumb_12 from Resources; if none is found the
        // previous sprite stays and only a log line is written.
        string thumbPath = "Thumbnails/thumb_" + character.PremadeId;
        var thumbImg = Resources.Load<Sprite>(thumbPath);

        if (thumbImg != null)
        {
          Thumbnail.sprite = thumbImg;
        }
        else
        {
          Debug.Log("could not find thumbnail " + thumbPath);
        }
      }

      // E.g. 3 traits with 5 icons fill slots 0 to 2 and the loop below clears slots 3 and 4; 6
      // traits with 5 icons leave the sixth trait unshown.
      int traitIdx = 0;
      int maxTraits = TraitIcons.Length;
      foreach (TraitType trait in character.Traits)
      {
        if (traitIdx >= maxTraits)
        {
          break;
        }

        TraitDefinition traitDef = TraitDefinition.GetTraitDefinition(trait);
        TraitIcons[traitIdx].sprite = traitDef.Icon;
        TraitIcons[traitIdx].enabled = true;
        TooltipTrigger trigger = TraitIcons[traitIdx].GetComponent<TooltipTrigger>();
        trigger.enabled = true;
        trigger.SetText("TitleText", Localization.LocalizeString(traitDef.Name, character));
        trigger.SetText("BodyText", traitDef.GetDetailedDescription(this.gameObject));

        traitIdx++;
      }

      // Without this, icons left from a previously displayed character with more traits would stay
      // visible.
      for (int i = traitIdx; i < maxTraits; ++i)
      {
        TraitIcons[i].sprite = null;
        TraitIcons[i].enabled = false;
      }

      UpdateDisplay();
      // Every display starts unselected.
      SetSelected(false);
    }
  }
}
