/*
 * Ability that requests a named upgrade, identified by SaveKey, on the object using it;
 * ApplyUpgrade, RestoreUpgrade and the pre-cost hook are empty here for subclasses to fill.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using System;
using System.Text;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
  public class UpgradeObjectAbility : CostAndProfessionGatedAbility
  {
    public int UpgradeMinutes = 60;
    public int StamIncrease = 1;
    public string SaveKey;

    public override bool CanBeUsed(GameObject user)
    {
      if (!base.CanBeUsed(user))
        return false;
      BuildingComponent component = user.GetComponent<BuildingComponent>();
      // An object still under construction cannot be upgraded; objects with no BuildingComponent
      // skip this check.
      if ((UnityEngine.Object) component != (UnityEngine.Object) null && !component.IsConstructionComplete())
        return false;
      UpgradeableComponent component1 = user.GetComponent<UpgradeableComponent>();
      // Objects without an UpgradeableComponent can never use it; otherwise that component decides
      // whether this SaveKey may be requested.
      return !((UnityEngine.Object) component1 == (UnityEngine.Object) null) && component1.CanRequestUpgrade(this.SaveKey);
    }

    protected override void OnUseBeforeConsumeCost(GameObject user)
    {
    }

    public virtual void ApplyUpgrade(GameObject user)
    {
    }

    public virtual void RestoreUpgrade(GameObject user, bool isInProgress)
    {
    }

    protected override StringBuilder BuildDescription(GameObject user)
    {
      StringBuilder stringBuilder = base.BuildDescription(user);
      UpgradeableComponent component = user.GetComponent<UpgradeableComponent>();
      // The progress line is added only when this ability's SaveKey is the upgrade currently
      // requested; SaveKey must be non-null here.
      if ((UnityEngine.Object) component != (UnityEngine.Object) null && this.SaveKey.Equals(component.RequestedUpgrade))
        stringBuilder.AppendLine("\n<color=#800000ff><i>Upgrade in Progress</i></color>");
      return stringBuilder;
    }
  }
}
