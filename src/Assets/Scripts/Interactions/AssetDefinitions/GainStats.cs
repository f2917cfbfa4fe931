/*
 * Grants a randomly chosen stat to an actor who uses a target, optionally with a particle effect,
 * a per-actor cooldown, a town message and use of the target's stacks. Test refuses use while the
 * cooldown runs, or when the target has a stack component with none left. Run routes to the target
 * and plays a one-shot animation. It then records the cooldown, applies the stat, takes a stack
 * and starts self crafting; the particle instance made in Run is destroyed in OnComplete.
 */
using System;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GainStats : InteractionAssetDefinition
    {
        public OneShotAnimState AnimToPlay;
        public float CooldownInHours = 0f;
        public StatType[] GainableStats;
        public LocalizedString MessageOnStatGain;
        public GameObject ParticleEffect;

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // The cooldown is looked up only when the definition has one, keyed by this
            // definition's asset path.
            if (CooldownInHours > 0f && CooldownTrackerComponent.GetCooldownRemainingTicks(actor, AssetPath) > 0)
            {
                return false;
            }

            StackedGatherableComponent stacks = target.GetComponent<StackedGatherableComponent>();
            // Targets without a stack component have no use limit.
            if (stacks != null && stacks.CurrentStacks <= 0)
            {
                return false;
            }
            return true;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new GainStatsInteraction();
        }

        private class GainStatsInteraction : Interaction
        {
            private GameObject mParticleInstance;
            protected override void OnComplete()
            {
                if (mParticleInstance != null)
                {
                    Utils.DestroyObjectSafe(mParticleInstance);
                    mParticleInstance = null;
                }

                base.OnComplete();
            }

            public override IEnumerator Run()
            {
                GainStats def = Definition as GainStats;

                SlotComponent slotting = Target.GetComponent<SlotComponent>();
                yield return RouteToSlot(Target, slotting.GetAllSlotsOfType(SlotComponent.SlotType.ROUTING));

                if (def.ParticleEffect != null)
                {
                    mParticleInstance = UnityEngine.Object.Instantiate(def.ParticleEffect);
                    mParticleInstance.transform.position = Actor.transform.position;
                }

                yield return PlayAnimation(def.AnimToPlay);

                // This check comes after both routing and the animation, so an exit during either
                // skips the cooldown and the stat gain.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                if (def.CooldownInHours > 0)
                {
                    // An actor without a cooldown tracker still gets the stat, with no cooldown
                    // recorded.
                    CooldownTrackerComponent cooldown = Actor.GetComponent<CooldownTrackerComponent>();
                    if (cooldown != null)
                    {
                        cooldown.AddCooldown(def.AssetPath, def.CooldownInHours);
                    }
                }

                GainRandomStat(mActorCharacterInstance.Description);

                StackedGatherableComponent stacks = Target.GetComponent<StackedGatherableComponent>();
                if (stacks != null)
                {
                    stacks.ChangeStacks(-1);
                }

                // Self crafting things that are single-use will get consumed upon completion
                SelfCraftingComponent craft = Target.GetComponent<SelfCraftingComponent>();
                // Starts crafting only when the target has a self-crafting component that is idle.
                if (craft != null && !craft.IsCrafting)
                {
                    craft.StartCrafting();
                }
            }

            private void GainRandomStat(CharacterDescriptionComponent desc)
            {
                GainStats def = Definition as GainStats;
                StatisticComponent statsComponent = desc.GetComponent<StatisticComponent>();
                // Picks uniformly among GainableStats; the integer Random.Range excludes its upper
                // bound, so three entries give index 0, 1 or 2.
                StatType randomableStat = def.GainableStats[UnityEngine.Random.Range(0, def.GainableStats.Length)];
                StatData stat = statsComponent.GetStatData(randomableStat);

                if (stat != null)
                {
                    // LIVES has its static change reset instead of raised by one; every other stat
                    // gains a static +1.
                    if (randomableStat == StatType.LIVES)
                    {
                        stat.ResetStaticChange();
                    }
                    else
                    {
                        stat.AddStaticChange(1);
                    }

                    // The message is formatted with the actor and the stat's localized name and
                    // posted as a positive town message.
                    if (def.MessageOnStatGain.IsEmpty == false)
                    {
                        StatUIInfo uiInfo = GlobalGameData.Tuning.GetStatUIInfo(randomableStat);
                        string localized = Localization.LocalizeString(def.MessageOnStatGain, new object[] { Actor, uiInfo.GetLocalizedName() });

                        Services.Town.AddMessage(new TownManager.TownMessage(localized, Actor.GetObjectId(), TownManager.TownMessage.MessageType.Positive), true);
                    }
                }
            }
        }
    }
}
