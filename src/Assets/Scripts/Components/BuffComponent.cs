/*
 * Holds the buffs on one game object, keyed by each definition's asset path, so a definition
 * appears at most once and adding it again calls OnReAdd on the existing instance. Each add or
 * remove fires a delayed kBuffsChanged event with the object's instance ID. Immunities are
 * reference-counted, and granting one queues conflicting buffs for removal on the next
 * PeriodicUpdate that advances time. PeriodicUpdate also passes time to buffs that implement
 * IPeriodicallyUpdatedBuff and, when enabled, sometimes queues an idle interaction whose thought
 * balloon shows a randomly chosen buff.
 */
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using static Assets.Scripts.Interactions.AssetDefinitions.PlayIdle;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.Components
{
  [DisallowMultipleComponent]
  public class BuffComponent : MonoBehaviour, IPersistable
  {
    public float MinHoursBetweenIdles = 1f;
    public bool PlayBuffIdles;
    [FormerlySerializedAs("Debug_InitialBuffs")]
    public BuffAssetDefinition[] DefaultInitialBuffs;
    [PersistedField]
    private Dictionary<string, BuffInstance> mBuffs = new Dictionary<string, BuffInstance>();
    /// <summary>
    /// Count of active grants per immunity type, so two sources granting the same immunity must
    /// both be removed before HasImmunity turns false. Created on first use.
    /// </summary>
    private Dictionary<BuffGrantedImmunities, int> mImmunities;
    /// <summary>
    /// Asset paths queued by AddImmunity; PeriodicUpdate drains the list and resets it to null.
    /// </summary>
    private List<string> mBuffsToRemoveOnNextUpdate;
    /// <summary>
    /// Game hours accumulated since the last buff idle; it grows only while PlayBuffIdles is set
    /// and resets only when an idle is queued.
    /// </summary>
    private float mTimeBetweenIdles;

    public BuffAssetDefinition[] InitialBuffs { get; set; }

    public IEnumerable<BuffInstance> Buffs => (IEnumerable<BuffInstance>) this.mBuffs.Values;

    private void Start()
    {
      // Runtime-assigned InitialBuffs go first, then the inspector defaults; a definition in both
      // lists reaches AddBuff twice, so the second time goes through OnReAdd.
      if (this.InitialBuffs != null)
      {
        foreach (BuffAssetDefinition initialBuff in this.InitialBuffs)
          this.AddBuff(initialBuff);
      }
      if (this.DefaultInitialBuffs == null)
        return;
      foreach (BuffAssetDefinition defaultInitialBuff in this.DefaultInitialBuffs)
        this.AddBuff(defaultInitialBuff);
    }

    private void OnRestore()
    {
      // The keys are copied first because entries are replaced or removed inside the loop.
      foreach (string index in new List<string>((IEnumerable<string>) this.mBuffs.Keys))
      {
        BuffInstance mBuff = this.mBuffs[index];
        if (mBuff.HasValidDefinition && mBuff.Definition.Persisted)
        {
          System.Type instanceType = mBuff.Definition.GetBuffInstanceType();
          // When the saved instance's class no longer matches what the definition creates, a fresh
          // instance takes over the saved state through OnRestoreFromOtherInstance; otherwise the
          // saved instance restores itself. Buffs with an invalid or non-persisted definition are
          // dropped.
          if (mBuff.GetType() != instanceType)
          {
            Debug.Log((object) ("Buff custom class Mismatch for " + index + ". Creating new buff instance with type: " + (instanceType?.ToString())));
            BuffInstance instance = mBuff.Definition.CreateInstance(this.gameObject);
            this.mBuffs[index] = instance;
            instance.OnRestoreFromOtherInstance(mBuff);
          }
          else
            mBuff.OnRestore();
        }
        else
          this.mBuffs.Remove(index);
      }
    }

    private void OnDestroy()
    {
      // Copying the keys lets RemoveBuff delete entries during the loop, so each remaining buff
      // gets OnRemove.
      foreach (string key in new List<string>((IEnumerable<string>) this.mBuffs.Keys))
        this.RemoveBuff(key);
    }

    public void RemoveBuff(string key)
    {
      if (!this.mBuffs.ContainsKey(key))
        return;
      BuffInstance mBuff = this.mBuffs[key];
      // The entry is removed before OnRemove runs, so HasBuff already reports false during that
      // callback.
      this.mBuffs.Remove(key);
      mBuff.OnRemove();
      Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kBuffsChanged, this.gameObject.GetInstanceID());
    }

    public void RemoveBuff(BuffAssetDefinition buff) => this.RemoveBuff(buff.AssetPath);

    public void AddBuff(BuffAssetDefinition buff)
    {
      // CanAdd can veto the buff entirely, in which case no event fires.
      if (!buff.CanAdd(this))
        return;
      string assetPath = buff.AssetPath;
      if (this.mBuffs.ContainsKey(assetPath))
      {
        this.mBuffs[assetPath].OnReAdd();
      }
      else
      {
        this.mBuffs.Add(assetPath, buff.CreateInstance(this.gameObject));
        this.mBuffs[assetPath].OnAdd();
      }
      Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kBuffsChanged, this.gameObject.GetInstanceID());
    }

    public void AddBuffInstance(BuffInstance buffInstance)
    {
      string assetPath = buffInstance.Definition.AssetPath;
      // An existing entry goes through RemoveBuff, so the old instance gets OnRemove and its own
      // change event before the new instance is stored.
      if (this.mBuffs.ContainsKey(assetPath))
        this.RemoveBuff(assetPath);
      this.mBuffs.Add(assetPath, buffInstance);
      buffInstance.OnAdd();
      Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kBuffsChanged, this.gameObject.GetInstanceID());
    }

    public bool HasBuff(BuffAssetDefinition buff) => this.HasBuff(buff.AssetPath);

    public bool HasBuff(string buffAssetPath) => this.mBuffs.ContainsKey(buffAssetPath);

    public BuffInstance GetBuffInstance(string buffAssetPath)
    {
      BuffInstance buffInstance;
      return this.mBuffs.TryGetValue(buffAssetPath, out buffInstance) ? buffInstance : (BuffInstance) null;
    }

    public int GetBuffStacks(BuffAssetDefinition buff)
    {
      BuffInstance buffInstance = this.GetBuffInstance(buff.AssetPath);
      return buffInstance != null ? buffInstance.Stacks : 0;
    }

    public void RollForBuffs(BuffIntPair[] buffTuning)
    {
      if (buffTuning == null || buffTuning.Length == 0)
        return;
      foreach (BuffIntPair buffTune in buffTuning)
        this.AddBuffWithChance(buffTune);
    }

    public bool AddBuffWithChance(BuffIntPair buffWithChance)
    {
      if (buffWithChance == null || buffWithChance.Buff == null)
        return false;
      float num = buffWithChance.Value;
      // Value is compared with an integer roll from 0 to 99: with Value 30, a roll of 12 adds the
      // buff and a roll of 45 does not.
      if (UnityEngine.Random.Range(0, 100) > num)
        return false;
      this.AddBuff(buffWithChance.Buff);
      return true;
    }

    public bool HasImmunity(BuffGrantedImmunities immunityType)
    {
      if (this.mImmunities == null)
        return false;
      int num = 0;
      this.mImmunities.TryGetValue(immunityType, out num);
      return num > 0;
    }

    public void AddImmunity(BuffGrantedImmunities immunityType)
    {
      if (this.mImmunities == null)
        this.mImmunities = new Dictionary<BuffGrantedImmunities, int>();
      int num = 0;
      this.mImmunities.TryGetValue(immunityType, out num);
      // A missing key reads as 0, so the first grant stores 1.
      this.mImmunities[immunityType] = num + 1;
      foreach (BuffInstance buffInstance in this.mBuffs.Values)
      {
        // Matching buffs are only queued, not removed, because mBuffs is being enumerated here.
        if (buffInstance.Definition.ExclusiveWithImmunity == immunityType)
        {
          if (this.mBuffsToRemoveOnNextUpdate == null)
            this.mBuffsToRemoveOnNextUpdate = new List<string>();
          this.mBuffsToRemoveOnNextUpdate.Add(buffInstance.Definition.AssetPath);
        }
      }
    }

    public void RemoveImmunity(BuffGrantedImmunities immunityType)
    {
      if (this.mImmunities == null)
        this.mImmunities = new Dictionary<BuffGrantedImmunities, int>();
      --this.mImmunities[immunityType];
    }

    public void PeriodicUpdate(PeriodicUpdateData updateData)
    {
      // Queued removals wait for an update that advances time; an update with zero hours leaves
      // them queued.
      if (this.mBuffsToRemoveOnNextUpdate != null && (double) updateData.HoursElapsed > 0.0)
      {
        foreach (string key in this.mBuffsToRemoveOnNextUpdate)
          this.RemoveBuff(key);
        this.mBuffsToRemoveOnNextUpdate = (List<string>) null;
      }
      // A snapshot, so the buff updates below can add or remove buffs without breaking the loop.
      List<BuffInstance> buffInstanceList = new List<BuffInstance>((IEnumerable<BuffInstance>) this.mBuffs.Values);
      GameObject gameObject = this.gameObject;
      InteractionQueueComponent component = gameObject.GetComponent<InteractionQueueComponent>();
      ThoughtBalloonComponent.ThoughtBalloonDefinition balloonDefinition = (ThoughtBalloonComponent.ThoughtBalloonDefinition) null;
      if (this.PlayBuffIdles)
      {
        this.mTimeBetweenIdles += updateData.HoursElapsed;
        // An idle is picked only when the object has an interaction queue with nothing running, is
        // out of combat, and more than MinHoursBetweenIdles have passed. With the default of 1
        // hour and updates of 0.25 hours, the fifth update is the first with enough time (1.25 >
        // 1).
        if ((Object) component != (Object) null && component.RunningInteraction == null && !Services.Combat.IsInCombat(gameObject) && (double) this.mTimeBetweenIdles > (double) this.MinHoursBetweenIdles)
          balloonDefinition = this.GetBuffIdle();
      }
      foreach (BuffInstance buffInstance in buffInstanceList)
      {
        if (buffInstance is IPeriodicallyUpdatedBuff periodicallyUpdatedBuff)
          periodicallyUpdatedBuff.PeriodicUpdate(updateData);
      }
      // The timer resets only when a balloon was produced; otherwise it keeps growing and is
      // checked again on the next update.
      if (balloonDefinition == null)
        return;
      this.mTimeBetweenIdles = 0.0f;
      BuffAssetDefinition linkedBuffDef = balloonDefinition.LinkedBuffDef;
      InteractionData interactionData = new InteractionData(gameObject, gameObject, Interaction.InteractionPriority.IDLE);
      // The interaction is built from tuning, filled with the chosen buff's animation, balloon and
      // localized idle name, then queued through AddNext at IDLE priority.
      PlayIdleInteraction obj = GlobalGameData.Tuning.PlayIdleInteraction.CreateAndSetupInstance(interactionData) as PlayIdleInteraction;
      obj.IdleAnim = linkedBuffDef.IdleAnim;
      obj.ThoughtBalloon = balloonDefinition;
      obj.IdleName = Localization.LocalizeString(linkedBuffDef.IdleActionName, (object) gameObject);
      component.AddNext((Interaction) obj, false);
    }

    public ThoughtBalloonComponent.ThoughtBalloonDefinition GetBuffIdle()
    {
      if (!this.PlayBuffIdles)
        return (ThoughtBalloonComponent.ThoughtBalloonDefinition) null;
      List<BuffInstance> buffInstanceList = new List<BuffInstance>((IEnumerable<BuffInstance>) this.mBuffs.Values);
      WeightedRandomSelector collector = new WeightedRandomSelector();
      ThoughtBalloonComponent.ThoughtBalloonDefinition balloonDefinition = (ThoughtBalloonComponent.ThoughtBalloonDefinition) null;
      foreach (BuffInstance buffInstance in buffInstanceList)
      {
        BuffAssetDefinition definition = buffInstance.Definition;
        // Only buffs with an idle animation are candidates, each weighted by its IdleWeight.
        if (collector != null && definition.IdleAnim != Animation.OneShotAnimState.None)
          collector.AddWeightedOption((object) buffInstance, definition.IdleWeight);
      }
      // If the selector yields no BuffInstance, the method returns null and PeriodicUpdate queues
      // nothing.
      if (collector.ChooseWeightedRandom() is BuffInstance weightedRandom)
      {
        BuffAssetDefinition definition = weightedRandom.Definition;
        balloonDefinition = new ThoughtBalloonComponent.ThoughtBalloonDefinition();
        balloonDefinition.Icon = definition.Icon;
        // The balloon colour comes from the tuning colour table, indexed by the instance's
        // Alignment.
        balloonDefinition.BackgroundColor = GlobalGameData.Tuning.BuffInstanceAlignmentColors[(int) weightedRandom.Alignment];
        balloonDefinition.HasOverlaySymbol = false;
        balloonDefinition.LinkedBuffDef = weightedRandom.Definition;
      }
      return balloonDefinition;
    }

    public static bool HasBuff(GameObject actor, BuffAssetDefinition buff)
    {
      BuffComponent component = actor.GetComponent<BuffComponent>();
      // Returns false when the actor has no BuffComponent.
      return !((Object) component == (Object) null) && component.HasBuff(buff);
    }
  }
}
