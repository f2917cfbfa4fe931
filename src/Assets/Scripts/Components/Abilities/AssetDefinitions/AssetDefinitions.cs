/*
 * Concrete abilities: buying livestock into a pen, certifying a character's profession, choosing a
 * target for an interaction under a cooldown, and a combat attack aimed at the last attack target.
 * Livestock buying goes through CostAndProfessionGatedAbility and only supplies its spawn effect.
 * Certification queues a forced interaction on the user. Target choosing plugs into TargetSelector
 * and can queue the same interaction for other characters in the interaction queue. The combat
 * ability overrides QueueSoloInteractionAbility's targeting and queueing.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using static Assets.Scripts.Interactions.AssetDefinitions.Combat_SpecialAttack;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/Buy Livestock", order = 1)]
    public class BuyLivestockAbility : CostAndProfessionGatedAbility
    {
        /// <summary>
        /// Values are cast to int and passed as premade ids to LivestockSpawner.
        /// </summary>
        public enum LiveStockIds
        {
            Unknown = -1,
            Livestock_Cow_Brown = 1070670963,
            Livestock_Cow_Holstein = 1070670963,
        }

        public CharacterSpawnPoint LivestockSpawner;
        public LiveStockIds[] PremadeIds;

        /// <summary>
        /// Adds pen capacity to the base checks. The user must carry a LivestockPenComponent, since
        /// it is used without a null check.
        /// </summary>
        public override bool CanBeUsed(GameObject user)
        {
            if (!base.CanBeUsed(user))
            {
                return false;
            }

            LivestockPenComponent livestockComponent = user.GetComponent<LivestockPenComponent>();
            if (!livestockComponent.CanAddLivestock())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the pen's limit after the base description, in dark red italics when the pen is
        /// full and in plain italics otherwise.
        /// </summary>
        protected override System.Text.StringBuilder BuildDescription(GameObject user)
        {
            System.Text.StringBuilder sb = base.BuildDescription(user);

            LivestockPenComponent pen = user.GetComponent<LivestockPenComponent>();

            if (!pen.CanAddLivestock())
            {
                sb.AppendLine("\n<color=#800000ff><i>Limit " + pen.MaxLivestock + "</i></color>");
            }
            else
            {
                sb.AppendLine("\n<i>Limit "+pen.MaxLivestock+"</i>");
            }

            return sb;
        }

        /// <summary>
        /// Picks one of the pen's spawn points and one premade id at random; Random.Range with ints
        /// excludes the upper bound, so any index from 0 to Length-1 can come up. It spawns at that
        /// slot's world position and rotation and adds the animal to the pen. Both arrays must be
        /// non-empty, because a length of 0 yields index 0, which is out of range.
        /// </summary>
        protected override void OnUseBeforeConsumeCost(GameObject user)
        {
            LivestockPenComponent pen = user.GetComponent<LivestockPenComponent>();
            SlotComponent slot = user.GetComponent<SlotComponent>();

            // slot we're going to use
            SlotComponent.SlotName spawnSlotName = pen.SpawnPoints[UnityEngine.Random.Range(0, pen.SpawnPoints.Length)];

            // premade we're going to spawn
            int premadeId = (int)PremadeIds[UnityEngine.Random.Range(0, PremadeIds.Length)];

            // spawn
            GameObject newLivestock = LivestockSpawner.Spawn(premadeId, slot.GetSlotWorldPosition(spawnSlotName), slot.GetSlotWorldRotation(spawnSlotName));

            // add to pen
            pen.AddLivestock(newLivestock);
        }
    }

    /// <summary>
    /// Lets a character whose profession experience is maxed out pay a cost to queue the
    /// change-to-professional interaction on themselves. It has no town profession or upgrade
    /// gating, and it uses Cost without a null check.
    /// </summary>
    public class CertifyProfessionAbility : AbilityAssetDefinition
    {
        public LocalizedString TrainingHeader;
        public AbilityCostTuning Cost;

        /// <summary>
        /// Refuses when the character has no profession or is below maximum experience, when costs
        /// are not met, or when the change-to-professional interaction is already queued. This
        /// keeps the ability from being offered again while one is pending.
        /// </summary>
        public override bool CanBeUsed(GameObject user)
        {
            ProfessionComponent professionComp = user.GetComponent<CharacterInstanceComponent>().Profession;
            if (professionComp == null || !professionComp.IsMaxedOutInExperience())
            {
                return false;
            }

            if (!Cost.AreCostsMet())
            {
                return false;
            }

            InteractionQueueComponent iqComp = user.GetComponent<InteractionQueueComponent>();
            if (iqComp.HasInteractionOfAssetPath(GlobalGameData.Tuning.ChangeToProfessionalDef.AssetPath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Queues the interaction with FORCED priority, with the user as both actor and target, and
        /// only then takes the cost.
        /// </summary>
        public override bool FinalizeUse(GameObject user)
        {
            // Queue the interaction
            InteractionData infoData = new InteractionData(user, user, Interaction.InteractionPriority.FORCED);
            GlobalGameData.Tuning.ChangeToProfessionalDef.Queue(infoData, true);

            // Consume material
            return Cost.ConsumeCost();
        }

        /// <summary>
        /// Appends a training line while floored experience is below ExperienceTillNextLevel at the
        /// current level. For example, 45.7 experience floors to 45, and against a requirement of
        /// 60 it adds the line with 45 and 60.
        /// </summary>
        public override void FormatTooltip(GameObject user, ModelShark.TooltipTrigger tooltip)
        {
            base.FormatTooltip(user, tooltip);
            Cost.SetTooltipStats(tooltip, true);

            string fullDescription = Localization.LocalizeString(Description, user);
            ProfessionComponent professionComp = user.GetComponent<CharacterInstanceComponent>().Profession;
            int currentExperience = Mathf.FloorToInt(professionComp.CurrentExperience);
            int requiredExperiece = GlobalGameData.Tuning.ExperienceTillNextLevel[professionComp.Level];

            if (currentExperience < requiredExperiece)
            {
                fullDescription += "\n" + Localization.LocalizeError(TrainingHeader, currentExperience, requiredExperiece);
            }

            tooltip.SetText("BodyText", fullDescription);
        }
    }

    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/ChooseInteractionTarget", order = 1)]
    public class ChooseInteractionTargetAbility : AbilityAssetDefinition, TargetSelector.ITargetSelectAbility
    {
        /// <summary>
        /// When true, other characters in the interaction queue that also have this ability and can
        /// use it receive the same interaction.
        /// </summary>
        public bool GroupQueue = true;
        public InteractionAssetDefinition InteractionToQueue;
        public Texture2D ValidTargetCursor;
        /// <summary>
        /// Zero or less means no cooldown is started.
        /// </summary>
        public float CooldownInHours;

        /// <summary>
        /// Usable whenever the user has no cooldown remaining for this ability's asset path.
        /// </summary>
        public override bool CanBeUsed(GameObject user)
        {
            return CooldownTrackerComponent.GetCooldownRemainingTicks(user, AssetPath) <= 0;
        }

        /// <summary>
        /// While the ability is on cooldown, BodyText is replaced with the description plus the
        /// remaining time. Otherwise the base tooltip stays as it is.
        /// </summary>
        public override void FormatTooltip(GameObject user, TooltipTrigger tooltip)
        {
            base.FormatTooltip(user, tooltip);

            long cooldownTicks = CooldownTrackerComponent.GetCooldownRemainingTicks(user, AssetPath);
            if (cooldownTicks > 0)
            {
                StringBuilder descBuilder = new StringBuilder(Localization.LocalizeString(Description));
                string ticksAsString = FormattedDate.GetTimeStringNoAlloc(cooldownTicks);
                string onCooldownString = Localization.LocalizeError(GlobalGameData.Tuning.CooldownRemaining, ticksAsString);
                descBuilder.AppendLine(onCooldownString);
                tooltip.SetText("BodyText", descBuilder.ToString());
            }
        }

        /// <summary>
        /// Switches the UI to target selection and gives it a selector with the default
        /// interactable layer mask. The cooldown starts only when a target is picked, through
        /// SelectTargetAndFinalize.
        /// </summary>
        public override void TryUse(GameObject user)
        {
            Services.UI.TransitionToState(StateType.IN_TARGET_SELECT);
            (Services.UI.GetCurrentState() as InTargetSelectState).StartTargetSelection(new TargetSelector(this, user));
        }

        /// <summary>
        /// Only objects on the character layer pass, and only if the interaction's test accepts
        /// them for this user.
        /// </summary>
        public bool CanTarget(GameObject user, GameObject mouseover, Vector3 location)
        {
            if (mouseover.layer != global::Utils.Layers.Character)
            {
                return false;
            }

            return this.InteractionToQueue.Test(user, mouseover, false);
        }

        /// <summary>
        /// Re-checks the cooldown at the moment of use, then starts a new one when CooldownInHours
        /// is positive.
        /// </summary>
        public override bool FinalizeUse(GameObject user)
        {
            if (CooldownTrackerComponent.GetCooldownRemainingTicks(user, AssetPath) > 0)
            {
                return false;
            }

            if (CooldownInHours > 0)
            {
                user.GetComponent<CooldownTrackerComponent>().AddCooldown(this.AssetPath, CooldownInHours);
            }
            
            return true;
        }

        /// <summary>
        /// A queued character joins only if it has an abilities component, holds this ability and
        /// is off cooldown for it.
        /// </summary>
        private bool ShouldAlsoQueueOnSelected(GameObject selected)
        {
            // making sure this person uses the same ability as the current actor
            AbilitiesComponent abilitiesComponent = selected.GetComponent<CharacterInstanceComponent>().Abilities;
            if (abilitiesComponent == null)
            {
                return false;
            }

            bool hasAbility = abilitiesComponent.HasAbility(this.AssetPath);
            if (!hasAbility)
            {
                return false;
            }

            return this.CanBeUsed(selected);
        }

        /// <summary>
        /// The user's entry goes first, followed by each other queued character that qualifies. All
        /// entries use USER_DIRECTED priority with the same target and point, and are queued as one
        /// list. Only the user's cooldown is started here.
        /// </summary>
        public void SelectTargetAndFinalize(GameObject user, GameObject target, Vector3 location)
        {
            if (this.FinalizeUse(user))
            {
                // queue interaction for all pulled characters
                List<InteractionData> list = new List<InteractionData>();
                list.Add(new InteractionData(user, target, Interaction.InteractionPriority.USER_DIRECTED, location));

                if (this.GroupQueue)
                {
                    List<GameObject> queue = Services.CharacterManager.GetInteractionQueueCharacters();
                    foreach (GameObject selected in queue)
                    {
                        if (selected != user && this.ShouldAlsoQueueOnSelected(selected))
                        {
                            list.Add(new InteractionData(selected, target, Interaction.InteractionPriority.USER_DIRECTED, location));
                        }
                    }
                }

                this.InteractionToQueue.Queue(list, true);
            }
        }

        public Texture2D GetValidTargetCursor(GameObject user)
        {
            return this.ValidTargetCursor;
        }

        /// <summary>
        /// Null makes TargetSelector fall back to its default invalid cursor.
        /// </summary>
        public Texture2D GetInvalidTargetCursor(GameObject user)
        {
            return null;
        }
    }

    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/Combat Ability", order = 1)]
    public class CombatSpecialAbility : QueueSoloInteractionAbility
    {
        public OneShotAnimState ResponseAnimOverride;
        public BuffIntPair ActorBuffChance;
        public BuffIntPair TargetBuffChance;
        public WeaponComponent.WeaponTuning AttackWeaponTuning;

        /// <summary>
        /// Targets the object from the user's latest Attack_Target history entry. Returns null when
        /// the user has no history tracker or no such entry.
        /// </summary>
        protected override GameObject GetTarget(GameObject user)
        {
            HistoryTrackerComponent ht = user.GetComponent<HistoryTrackerComponent>();
            if (ht == null)
            {
                return null;
            }

            HistoryEntry mostRecentAttackEntry = ht.GetLatestEntry(HistoryType.Attack_Target);
            if (mostRecentAttackEntry == null)
            {
                return null;
            }

            return Services.ObjectManager.GetObject(mostRecentAttackEntry.TargetId);
        }

        /// <summary>
        /// Builds each interaction instance here rather than queuing the list directly, so that
        /// combat special attacks can record which ability launched them. Instances of other types
        /// are added without that step.
        /// </summary>
        protected override void QueueSoloInteraction(List<InteractionData> list)
        {
            foreach (InteractionData data in list)
            {
                InteractionQueueComponent iqComp = data.Actor.GetComponent<InteractionQueueComponent>();
                Combat_SpecialAttackInteraction combatInstance = this.InteractionToQueue.CreateAndSetupInstance(data) as Combat_SpecialAttackInteraction;
                if (combatInstance != null)
                {
                    combatInstance.UsedAbility = this;
                }
                iqComp.Add(combatInstance, true);
            }
        }
    }
}
