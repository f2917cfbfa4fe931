/*
 * StatData stores a stat's persisted base value and accumulated static change. Recalculate turns
 * these into the current value by applying the modifiers in ModificationType order and rounding.
 * Each mutator calls Recalculate, which raises kStatChanged for the instance id set by
 * SetInstanceId. StatModifier instances are created through CreateNewModifier so they join the
 * owner's list. Changing a modifier's type or value does not recalculate anything until
 * CallRecalculateOnOwner or another mutator runs. StatUIInfo is serializable display data for a
 * stat.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using System;

namespace Assets.Scripts.Components.Stats
{
  [PersistedClass]
  public class StatData
  {
    private int mBaseValue;
    private int mLevelUpAddition;
    [DefaultValue(StatType.UNDEFINED)]
    private StatType mStatType;
    [NotPersisted]
    private int mCurrentValue;
    [NotPersisted]
    private List<StatModifier> mStatModifiers;
    [NotPersisted]
    private int mInstanceId;

    public int BaseValue
    {
      get { return mBaseValue; }
    }

    public StatType Stat
    {
      get { return mStatType; }
    }

    public int Value
    {
      get { return mCurrentValue; }
    }

    public int ValueWithoutModifiers
    {
      get
      {
        // Base plus static change. Example: base 10 and change 2 give 12.
        return mBaseValue + mLevelUpAddition;
      }
    }

    public delegate void StatChanged(float oldValue, float newValue);

    public StatData(StatType statType, int initialValue)
    {
      mBaseValue = initialValue;
      mStatType = statType;
    }

    public void ForceSetStatType(StatType statType)
    {
      mStatType = statType;
    }

    /// <summary>
    /// Example: 10 + 2 = 12. MULTIPLY 1.5 gives 18, ADD 3 gives 21, and MULTIPLY_AFTER_ADD 2 gives
    /// 42, because sorting places the types in enum order. A SET modifier sorts last and replaces
    /// the result.
    /// </summary>
    public void Recalculate()
    {
      int prevValue = mCurrentValue;
      float tempValue = mBaseValue + mLevelUpAddition;
      if (mStatModifiers != null)
      {
        mStatModifiers.Sort();

        foreach (StatModifier mod in mStatModifiers)
        {
          tempValue = mod.GetAppliedValue(tempValue);
        }
      }
      mCurrentValue = Mathf.RoundToInt(tempValue);

      // No event is raised before an instance id is set or while the events manager is missing.
      if (mInstanceId != 0 && Services.EventsManager != null)
      {
        Services.EventsManager.TriggerEvent(GlobalEventType.kStatChanged, new StatChangedEvent(mStatType, prevValue, mCurrentValue), mInstanceId);
      }
    }

    /// <summary>
    /// The new modifier starts as UNKNOWN with value 0. The caller sets ModType and ModifierValue
    /// and then recalculates.
    /// </summary>
    public StatModifier CreateNewModifier(string modName)
    {
      if (mStatModifiers == null)
      {
        mStatModifiers = new List<StatModifier>();
      }
      StatModifier modifier = new StatModifier(this, modName);
      mStatModifiers.Add(modifier);
      return modifier;
    }

    /// <summary>
    /// Removing a modifier does not recalculate, so Value keeps the old result until the next
    /// Recalculate.
    /// </summary>
    public void RemoveModifier(StatModifier modifier)
    {
      if (mStatModifiers != null)
      {
        mStatModifiers.Remove(modifier);
      }
    }

    public void AddStaticChange(int change)
    {
      mLevelUpAddition += change;
      Recalculate();
    }

    public void ResetStaticChange()
    {
      mLevelUpAddition = 0;
      Recalculate();
    }

    public void SetBaseValue(int newBaseValue)
    {
      mBaseValue = newBaseValue;
      Recalculate();
    }

    public void SetInstanceId(int id)
    {
      mInstanceId = id;
    }
  }

  public class StatModifier : IComparable
  {
    StatData mOwner;

    public enum ModificationType
    {
      UNKNOWN,
      MULTIPLY,
      ADD,
      MULTIPLY_AFTER_ADD, // compares with ADD meaning its always applied after
      /// <summary>
      /// The explicit 5 still sorts SET after every other type, so it overrides all earlier steps.
      /// </summary>
      SET = 5,
    }

    public StatType Stat
    {
      get
      {
        return mOwner.Stat;
      }
    }

    public string Name { get; private set; }

    public ModificationType ModType;
    public float ModifierValue;

    public StatModifier(StatData owner, string modName)
    {
      mOwner = owner;
      Name = modName;
    }

    /// <summary>
    /// Only the numeric ModType is compared, so modifiers of the same type have no defined order
    /// after sorting. An object that is not a StatModifier compares as equal.
    /// </summary>
    public int CompareTo(object obj)
    {
      StatModifier otherMod = obj as StatModifier;
      if (otherMod != null)
      {
        return ModType.CompareTo(otherMod.ModType);
      }
      return 0;
    }

    public float GetAppliedValue(float currentValue)
    {
      // A type without a case, such as UNKNOWN, returns -1.
      switch (ModType)
      {
        case ModificationType.MULTIPLY:
          return currentValue * ModifierValue;
        case ModificationType.ADD:
          return currentValue + ModifierValue;
        case ModificationType.SET:
          return ModifierValue;
        case ModificationType.MULTIPLY_AFTER_ADD:
          return currentValue * ModifierValue;
      }
      return -1f;
    }

    /// <summary>
    /// Clearing the owner makes later CallRecalculateOnOwner calls do nothing. The owner itself is
    /// not recalculated here.
    /// </summary>
    public void RemoveFromOwner()
    {
      if (mOwner != null)
      {
        mOwner.RemoveModifier(this);
        mOwner = null;
      }
    }

    public void CallRecalculateOnOwner()
    {
      if (mOwner != null)
      {
        mOwner.Recalculate();
      }
    }
  }

  [Serializable]
  public class StatUIInfo
  {
    public StatType Stat;
    public Sprite Icon;
    public LocalizedString Name;
    public LocalizedString Description;
    public LocalizedString ModiferAmount;
    public int IntTuning1;
    public float FloatTuning1;
    public bool DisplayedInStatList;

    public string GetLocalizedName()
    {
      return Assets.Scripts.Service.Localization.LocalizeString(Name);
    }

    public string GetLocalizedDescription()
    {
      // IntTuning1 is passed to the localized description as its argument.
      return Assets.Scripts.Service.Localization.LocalizeString(Description, IntTuning1);
    }
  }
}
