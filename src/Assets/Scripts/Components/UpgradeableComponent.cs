using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Stats;
#if UNITY_EDITOR
using Assets.Scripts.HelperClasses;
#endif

namespace Assets.Scripts.Components {
  /**
   * This component processes requests from owned objects to upgrade the object it is attached to.
   * 
   * Owned objects request to upgrade some feature of a persistent game object (such as a building) in the world.  This
   * component will add a particular feature to the building, modeled by one of its UpgradeObjectAbility's, over time
   * as workers tick away at the required number of minutes.
   */ 
  [DisallowMultipleComponent]
  public class UpgradeableComponent : MonoBehaviour, IPersistable, ILevelLoadedListener {
#if UNITY_EDITOR
    [ReadOnly]
#endif
    public bool DebugCompleteAllUpgrades = false;

    public UpgradeObjectAbility[] UpgradeAbilities;

    [PersistedField]
    private List<string> mCompletedUpgrades;

    [PersistedField]
    private string mRequestedUpgrade;

    [PersistedField]
    private float mUpgradeProgress = 0f;

    [PersistedField]
    private float mCurrentUpgradeHealthIncrease = 0f;

    private StatModifier mStamModRef;

    /**
     * Public accessors.
     */
    public string RequestedUpgrade {
      get { return mRequestedUpgrade; }
    }

    public float UpgradeProgress {
      get { return mUpgradeProgress; }
    }

    /**
     * Called just prior to the first Update frame on the game object having this component attached to it.
     * 
     * This method is here for debug purposes.  If we've selected the debug complete-all-upgrades flag, we
     * just add all possible upgrades to the set nof completed upgrades.
     */
    private void Awake() {
      if (DebugCompleteAllUpgrades) {
        if (mCompletedUpgrades == null) {
          mCompletedUpgrades = new List<string>();
        }
        foreach (UpgradeObjectAbility upgradeAbility in UpgradeAbilities) {
          mCompletedUpgrades.Add(upgradeAbility.SaveKey);
        }
      }
    }

    /**
     * Called once the first Update frame has been called on the game object.
     * 
     * This method checks each upgrade ability to see if it has already been completed.  If not, we add the
     * upgrade abilities to the game object's abilities component.
     */
    private void Start() {
      AbilitiesComponent abilitiesComponent = GetComponent<AbilitiesComponent>();
      if (abilitiesComponent != null) {
        foreach (UpgradeObjectAbility upgradeAbility in UpgradeAbilities) {
          if (!HasUpgrade(upgradeAbility.SaveKey)) {
            abilitiesComponent.AddAbility(upgradeAbility, true);
          }
        }
      }
    }

    /**
     * Called on all active game objects by the backend manager, which is used for post-object hookups.
     * 
     * This method processes restored completed and requested upgrades, if they exist.
     */
    public void OnLevelLoaded() {
      foreach (UpgradeObjectAbility upgradeAbility in UpgradeAbilities) {
        string saveKeyOfUpgrade = upgradeAbility.SaveKey;
        if (HasUpgrade(saveKeyOfUpgrade)) {
          upgradeAbility.RestoreUpgrade(gameObject, false);
          ApplyStamModification(upgradeAbility, false);
        } else if (saveKeyOfUpgrade.Equals(mRequestedUpgrade)) {
          upgradeAbility.RestoreUpgrade(gameObject, true);
          ApplyStamModification(upgradeAbility, false);
        }
      }
    }

    private void ApplyStamModification(UpgradeObjectAbility ability, bool forceSetHealthToCurrent) {
      if (ability.StamIncrease != 0) {
        StatisticComponent stats = GetComponent<StatisticComponent>();
        if (mStamModRef == null) {
          mStamModRef = stats.CreateModifierNoApply(StatType.STAMINA, "Upgrades ");
          mStamModRef.ModType = StatModifier.ModificationType.ADD;
        }
        var health_data = GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH);

        var oldValue = health_data.Value;

        mStamModRef.ModifierValue += ability.StamIncrease;
        stats.ApplyModifiers();
        if (forceSetHealthToCurrent) {
          health_data.SetValue(oldValue);
        }
      }
    }


    /**
     * Returns the tuning of the currently requested upgrade, or null if none is requested.
     */
    public UpgradeObjectAbility GetRequestedUpgradeTuning() {
      if (mRequestedUpgrade != null) {
        return GetUpgrade(mRequestedUpgrade);
      }
      return null;
    }

    public UpgradeObjectAbility GetUpgrade(string saveKey) {
      foreach (UpgradeObjectAbility upgradeAbility in UpgradeAbilities) {
        if (upgradeAbility.SaveKey.Equals(saveKey)) {
          return upgradeAbility;
        }
      }
      return null;
    }

    /**
     * Sets the requested upgrade if the object has not already completed the requested upgrade and if it isn't
     * already processing another requested upgrade.  If this operation is successful, we return true.  Otherwise,
     * we return false.
     */
    public bool SetRequestedUpgrade(string upgradeSaveKey) {
      if (HasUpgrade(upgradeSaveKey)) {
        return false;
      }

      if (mRequestedUpgrade != null && mRequestedUpgrade.Equals(upgradeSaveKey)) {
        return false;
      }

      UpgradeObjectAbility upgradeAbility = GetUpgrade(upgradeSaveKey);

      if (upgradeAbility == null) {
        return false;
      }

      mRequestedUpgrade = upgradeSaveKey;
      mUpgradeProgress = 0f;
      ApplyStamModification(upgradeAbility, true);

      var health_data = GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH);
      mCurrentUpgradeHealthIncrease = health_data.MaxValueWithOverride - health_data.Value;
      return true;
    }

    /**
     * This method checks to see if the object has the given upgrade or not.
     */
    public bool HasUpgrade(string saveKey) {
      if (mCompletedUpgrades == null) {
        return false;
      }
      return mCompletedUpgrades.Contains(saveKey);
    }

    public bool HasAnyUpgrade() {
      return mCompletedUpgrades != null && mCompletedUpgrades.Count > 0;
    }

    /**
     * Determines if we can make a requested upgrade.
     */
    public bool CanRequestUpgrade(string saveKey) {
      if (HasUpgrade(saveKey)) {
        return false;
      }
      if (mRequestedUpgrade != null) {
        return false;
      }
      return true;
    }

    /**
     * A mechanism to increase the progress towards completion incrementally, this method takes a parameter
     *  of how much progress was made toward incrementing the upgrade progress.
     */
    public bool IncrementProgress(float changeInMins) {
      if (mRequestedUpgrade != null) {
        mUpgradeProgress += changeInMins;
        UpgradeObjectAbility requestedUpgrade = GetUpgrade(mRequestedUpgrade);
        if(requestedUpgrade != null) {
          float healthIncrease = changeInMins / requestedUpgrade.UpgradeMinutes * mCurrentUpgradeHealthIncrease;
          GetComponent<MotiveComponent>().ModifyMotive(Motive.HEALTH, healthIncrease);
          return true;
        }
      }
      return false;
    }

    /**
     * This method adds the saveKey to the completed upgrades and if it matches the requested upgrade,
     * clears out all the upgrade-related variables.
     */
    public void SaveUpgradeAndClearRequests(string saveKey) {
      if (mCompletedUpgrades == null) {
        mCompletedUpgrades = new List<string>();
      }
      mCompletedUpgrades.Add(saveKey);

      if (saveKey.Equals(mRequestedUpgrade)) {
        mRequestedUpgrade = null;
        mUpgradeProgress = 0f;
        mCurrentUpgradeHealthIncrease = 0f;
      }

      AbilitiesComponent abilitiesComponent = GetComponent<AbilitiesComponent>();
      if (abilitiesComponent != null) {
        UpgradeObjectAbility upgradeAbility = GetUpgrade(saveKey);
        if (upgradeAbility != null) {
          abilitiesComponent.RemoveAbility(upgradeAbility, true);
        }
      }
      var eventData = new ObjectIdEventData(Utils.GetObjectId(gameObject));
      OwnableObjectComponent ownableComp = GetComponent<OwnableObjectComponent>();
      if (ownableComp != null) {
        foreach (var ownerId in ownableComp.Owners) {
          GameObject ownerChar = Services.CharacterManager.GetCharacter(ownerId);
          if (ownerChar != null) {
            Services.EventsManager.TriggerEvent(GlobalEventType.kOwnedObjectUpgraded, eventData, ownerChar.GetInstanceID());
          }
        }
      }
      Services.EventsManager.TriggerEvent(GlobalEventType.kObjectUpgraded, eventData, gameObject.GetInstanceID());
    }
  }
}
