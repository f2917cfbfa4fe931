/*
 * Drives a selection dialog that lists hireable professions with their gold cost and, on accept,
 * pays the cost and spawns a matching town member. PopulateDialog adds one row per trade,
 * MarkItemAsChosen records the row the player picks, and OnOptionButtonClicked performs the
 * purchase for that recorded trade. Whether a row can be hired depends on the population limit,
 * the player's inventory and, in campaign mode, the set of known professions built in the
 * constructor.
 */
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  public class HireProfessionDialogController : SelectItemDialog.IController
  {
    private List<HireProfessionDialogController.HireCostDef> mTrades;
    private HireProfessionDialogController.HireCostDef mSelectedTrade;
    private SelectItemDialog.Tuning mTuning;
    private HashSet<ProfessionType> mKnownProfessions;

    public HireProfessionDialogController(SelectItemDialog.Tuning tuning, HireProfessionDialogController.HireCostDef[] trades)
    {
      this.mTuning = tuning;
      // Copies the array, so later changes to it do not alter the listed trades.
      this.mTrades = new List<HireProfessionDialogController.HireCostDef>((IEnumerable<HireProfessionDialogController.HireCostDef>) trades);
      // The known set is the discovered professions plus any the level tuning forces as known;
      // duplicates collapse in the HashSet.
      this.mKnownProfessions = new HashSet<ProfessionType>((IEnumerable<ProfessionType>) Assets.Scripts.Service.GlobalGameData.Instance.CharactersData.GetDiscoveredProfessions());
      if (Assets.Scripts.Service.Services.LevelTuning.ForcedKnownProfessions == null)
        return;
      foreach (ProfessionType professionType in Assets.Scripts.Service.Services.LevelTuning.ForcedKnownProfessions)
        this.mKnownProfessions.Add(professionType);
    }

    public void SetupLabels(SelectItemDialog dialog)
    {
      this.mTuning.SetupDialog(dialog);
    }

    public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
    {
      // Anything other than a HireCostDef is logged and leaves the previous selection in place.
      if (tag is HireProfessionDialogController.HireCostDef)
        this.mSelectedTrade = tag as HireProfessionDialogController.HireCostDef;
      else
        Debug.LogError((object) ("Could not cast tag " + (tag != null ? tag.ToString() : (string) null) + " to be a trade"));
    }

    public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
    {
      if (option == SelectItemDialog.Option.ACCEPT)
      {
        if (this.mSelectedTrade != null)
        {
          // If the inventory cannot pay, nothing else happens and the dialog stays open.
          if (Assets.Scripts.Service.Services.InventoryManager.RemoveCanonical(this.mSelectedTrade.Cost.CatalogInfo, this.mSelectedTrade.Cost.Value))
          {
            int townLevel = Assets.Scripts.Service.Services.Town.GetPopularity0To5();
            // Town popularity, from 0 to 5, picks the rarity of the character that may be spawned.
            SimpleCharacterDescription.Rarity rarity = Assets.Scripts.Service.Services.Town.GetRaritiesForTownPopularity(townLevel);
            HashSet<ProfessionType> professionTypeSet = new HashSet<ProfessionType>();
            professionTypeSet.Add(this.mSelectedTrade.Profession.ProfType);
            // Asks for at most one unused description of the player's faction with the chosen
            // profession; when none is available, the cost is still spent and the dialog still
            // closes.
            List<int> unusedSimpleCharacterDescription = Assets.Scripts.Service.Services.CharacterManager.GetUnusedSimpleCharacterDescription(Assets.Scripts.Service.Services.Factions.PlayerFactionType, rarity, professionTypeSet, SimpleCharacterDescription.CharacterFlags.NONE, 1);
            if (unusedSimpleCharacterDescription.Count > 0)
              Assets.Scripts.Service.Services.Town.ForceSpawnTownMember(unusedSimpleCharacterDescription[0]);
            Assets.Scripts.Service.GlobalGameData.Instance.PlayUISound(Assets.Scripts.Service.GlobalGameData.Tuning.ShopSuccessSound);
            dialog.Close();
          }
          // The selection is cleared whether or not payment succeeded, so a second accept needs a
          // new choice.
          this.mSelectedTrade = (HireProfessionDialogController.HireCostDef) null;
        }
        // ACCEPT always returns false, and every other option returns true.
        return false;
      }
      return true;
    }

    private bool IsHirePossible(HireProfessionDialogController.HireCostDef trade)
    {
      // Example: a cost of 50 with 40 in stock fails here, before the profession check.
      if (Assets.Scripts.Service.Services.InventoryManager.GetCount(trade.Cost.CatalogInfo) < trade.Cost.Value)
        return false;
      // Outside campaign mode, any profession may be hired once the cost can be paid.
      return Assets.Scripts.Service.GlobalGameData.Instance.CurrentSaveMetaData.Mode != GameMode.Campaign || this.mKnownProfessions.Contains(trade.Profession.ProfType);
    }

    public void PopulateDialog(SelectItemDialog dialog)
    {
      // Example: 12 player-controlled characters with MaxPopulation 12 counts as full, which
      // disables every row and replaces each description with the max-population error.
      bool isPopulationFull = Assets.Scripts.Service.Services.CharacterManager.NumPlayerControlledCharacters >= Assets.Scripts.Service.Services.LevelTuning.MaxPopulation;
      foreach (HireProfessionDialogController.HireCostDef trade in this.mTrades)
      {
        ProfessionAssetDefinition profession = trade.Profession;
        bool canHire = !isPopulationFull && this.IsHirePossible(trade);
        string description = isPopulationFull ? Assets.Scripts.Service.Localization.LocalizeError(Assets.Scripts.Service.GlobalGameData.Tuning.MaxPopReached) : Assets.Scripts.Service.Localization.LocalizeString(profession.Description);
        // Appends a TextMeshPro sprite tag so the cost shows with the gold icon.
        string count = trade.Cost.Value.ToString() + " <sprite name=\"resource_gold\">";
        dialog.AddItem(profession.Icon, Color.white, Assets.Scripts.Service.Localization.LocalizeString(profession.Name), description, count, (object) trade, canHire ? ItemDialogRow.InteractionType.Interactable : ItemDialogRow.InteractionType.Disabled);
      }
      // Keeps an existing selection and only picks the first enabled row when none was chosen.
      if (this.mSelectedTrade != null)
        return;
      dialog.SelectFirstInteractableItem();
    }

    public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
    {
      // Non-accept options are always enabled; accept follows the same cost and known-profession
      // test used for the rows.
      return option != SelectItemDialog.Option.ACCEPT || this.IsHirePossible(tag as HireProfessionDialogController.HireCostDef);
    }

    public void OnSortChanged(SelectItemDialog dialog)
    {
    }

    [Serializable]
    public class HireCostDef
    {
      public CatalogDataIntPair Cost;
      public ProfessionAssetDefinition Profession;
    }
  }
}
