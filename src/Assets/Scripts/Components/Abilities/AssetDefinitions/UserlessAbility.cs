/*
 * Base for abilities gated by a cost and by profession requirements. Requirements are checked two
 * ways: an actor qualifies by meeting any one of them, while the town must meet all of them, and
 * an empty or missing list passes both checks.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using System.Text;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
  public abstract class UserlessAbility : AbilityAssetDefinition
  {
    public AbilityCostTuning Cost;
    public ProfessionRequirement[] ProfRequirements;

    public abstract int AbilityCategory { get; }

    /// <summary>
    /// One line per requirement, so the tooltip lists them under the description; the result is
    /// empty when there are none.
    /// </summary>
    public string GetRequirementsString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      if (this.ProfRequirements != null && this.ProfRequirements.Length > 0)
      {
        foreach (ProfessionRequirement profRequirement in this.ProfRequirements)
          stringBuilder.AppendLine(profRequirement.GetRequirementString());
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns on the first requirement met, so the order only affects how many are checked.
    /// </summary>
    public bool DoesActorMeetProfessionRequirement(GameObject actor)
    {
      if (this.ProfRequirements == null || this.ProfRequirements.Length == 0)
        return true;
      foreach (ProfessionRequirement profReq in this.ProfRequirements)
      {
        if (profReq.DoesActorMeetRequirement(actor))
          return true;
      }
      return false;
    }

    public string GetTooltipDescription() => this.GetLocalizedDescription() + "\n" + this.GetRequirementsString();

    /// <summary>
    /// A missing Cost counts as met; HasBeenLearned is checked first.
    /// </summary>
    public override bool CanBeUsed(GameObject user) => this.HasBeenLearned(user) && (this.Cost == null || this.Cost.AreCostsMet());

    protected bool TownMeetsProfRequirements()
    {
      if (this.ProfRequirements != null && this.ProfRequirements.Length > 0)
      {
        foreach (ProfessionRequirement profReq in this.ProfRequirements)
        {
          if (!profReq.DoesTownMeetRequirement())
            return false;
        }
      }
      return true;
    }
  }
}
