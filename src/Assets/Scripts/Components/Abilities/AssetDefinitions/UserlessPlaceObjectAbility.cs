/*
 * Ability that places a catalog object through the build UI. TryUse switches the UI to build mode
 * and hands it a placer for PlacedItemCatalog; the cost is consumed only when placement is
 * finalized through OnPlacementFinalize. Name and description fall back to the placed catalog's
 * own when this asset leaves them empty.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;
using StateMachine = Assets.Scripts.UI.StateMachine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
  [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/Userless Place Object", order = 1)]
  public class UserlessPlaceObjectAbility : UserlessAbility, ObjectPlacer.IPlaceAbility
  {
    public CatalogInfo PlacedItemCatalog;
    public GameObject VisualizerOverride;
    public InBuildState.BuildCategory Category = InBuildState.BuildCategory.Building;
    public ObjectPlacer.PlacerType PlacerToCreate;
    public int RequiredCampaignLevel;
    public Trait.TraitType TraitRequestReward;

    public override int AbilityCategory => (int) this.Category;

    public override string GetLocalizedDescription(GameObject user = null) => this.Description == null || this.Description.IsEmpty ? Localization.LocalizeString(this.PlacedItemCatalog.Description) : base.GetLocalizedDescription(user);

    public override string GetLocalizedName(GameObject user = null) => this.Name == null || this.Name.IsEmpty ? Localization.LocalizeString(this.PlacedItemCatalog.Name) : base.GetLocalizedName(user);

    public override bool HasBeenLearned(GameObject unused)
    {
      if (Services.Town.Debug_LearnAllAbilities)
        return true;
      // Not learned when the town misses a profession requirement, when a campaign save's
      // LevelIndex is below RequiredCampaignLevel (2 against 3 fails), or when a trait reward is
      // set and this asset path is not unlocked in the characters data; the debug flag above skips
      // all of these checks.
      if (!this.TownMeetsProfRequirements() || GlobalGameData.Instance.CurrentSaveMetaData.Mode == GameMode.Campaign && this.RequiredCampaignLevel > 0 && Services.Persistence.LevelIndex < this.RequiredCampaignLevel || this.TraitRequestReward != Trait.TraitType.Unknown && !GlobalGameData.Instance.CharactersData.IsUnlocked(this.AssetPath))
        return false;
      return true;
    }

    public override void TryUse(GameObject user)
    {
      // The transition must come first, because the placement is started on the current UI state
      // cast to InBuildState.
      Services.UI.TransitionToState(StateMachine.StateType.IN_BUILD);
      (Services.UI.GetCurrentState() as InBuildState).StartObjectPlacement(ObjectPlacer.CreatePlacer(this.PlacerToCreate, this.PlacedItemCatalog, (ObjectPlacer.IPlaceAbility) this, user));
    }

    public void OnPlacementFinalize(GameObject user, GameObject placedObject) => this.FinalizeUse(user);

    public override bool FinalizeUse(GameObject user) => this.Cost == null || this.Cost.ConsumeCost();

    public AbilityCostTuning GetCost() => this.Cost;

    /// <summary>
    /// The override prefab is instantiated as is; otherwise a full catalog object is made at the
    /// origin.
    /// </summary>
    public GameObject CreateVisualizer() => !((UnityEngine.Object) this.VisualizerOverride != (UnityEngine.Object) null) ? this.PlacedItemCatalog.CreateNewObject((Transform) null, Vector3.zero, Quaternion.identity, true, true) : UnityEngine.Object.Instantiate<GameObject>(this.VisualizerOverride);

    public static bool IsProfRequirementMet(ProfessionRequirement profReq)
    {
      TownManager.TownProfHistory profHistory = Services.Town.GetProfHistory(profReq.ProfType);
      ProfessionAssetDefinition.GetMainProfessionDef(profReq.ProfType);
      bool flag = (AssetTuningDefinition) profReq.RequiredTalent == (AssetTuningDefinition) null;
      if (!flag && profHistory != null)
        flag = Services.Town.GetTownTalentRank(profReq.RequiredTalent) > 0;
      // True only when the town has history for the profession, its current max level is at least
      // RequiredLevel, and any required talent has a rank above 0; RequiredLevel 2 with
      // CurrentMaxLevel 3 and no talent passes.
      return flag && profHistory != null && profReq.RequiredLevel <= profHistory.CurrentMaxLevel;
    }
  }
}
