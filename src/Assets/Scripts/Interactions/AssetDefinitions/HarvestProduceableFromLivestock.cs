using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    /// <summary>
    /// This interaction handles petting a livestock character that has a buff signifying they are ready to be harvested,
    /// and have them produce materials.
    /// </summary>
    public class HarvestProduceableFromLivestock : SocialA
    {
        [Header("Harvest Produceable Specific Fields")]
        public BuffAssetDefinition RequiredBuff;

        /// <summary>
        /// Motive relative changes that are performed on the target. This is primarily used to restore relevant happiness meters for
        /// the harvest creature as part of a happiness loop.
        /// </summary>
        public MotiveFloatPair[] TargetMotiveChanges;

        public LootDropsTable ProducedItems = new LootDropsTable();
        public int LootSpawnRadius = 1;

        protected override Interaction CreateInteractionInstance()
        {
            return new HarvestProduceableFromLivestockInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // The actor must target another actor, not itself though.
            if (target == actor)
            {
                // Do not target itself please
                return false;
            }

            // Check that the target has the required buff for the interaction
            if (!BuffComponent.HasBuff(target, RequiredBuff))
            {
                return false;
            }

            FactionManager.FactionType actorFaction = Services.Factions.GetFaction(actor);
            FactionManager.FactionType targetFaction = Services.Factions.GetFaction(target);
            if (Services.Factions.GetFactionReaction(actorFaction, targetFaction) != FactionManager.FactionReaction.FRIENDLY)
            {
                return false;
            }

            if (isAutonomous)
            {
                if (actorFaction != targetFaction)
                {
                    return false;
                }

                if (!Utils.CanBeInterruptedForSocials(target))
                {
                    return false;
                }

                // Can't interrupt work or cooking
                if (Utils.GetRunningInteractionPriority(target) > Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION)
                {
                    return false;
                }
            }

            return true;
        }

        private class HarvestProduceableFromLivestockInteraction : SocialAInteraction
        {
            protected override void OnSocialSuccessful()
            {
                HarvestProduceableFromLivestock def = (HarvestProduceableFromLivestock)Definition;

                // Try to spawn the items near the actor.
                GameObject instLoot = LootComponent.SpawnLoot(def.ProducedItems.RollLoot(), Actor.transform.position, def.LootSpawnRadius);

                // Run the change in the target.
                MotiveFloatPair[] motiveFloatPair = def.TargetMotiveChanges;
                if (motiveFloatPair != null && motiveFloatPair.Length > 0)
                {
                    // Apply the change to the target.
                    MotiveComponent motiveComponentTarget = Target.GetComponent<MotiveComponent>();
                    for (int fpi = 0; fpi < motiveFloatPair.Length; ++fpi)
                    {
                        motiveComponentTarget.ModifyMotive(motiveFloatPair[fpi].Motive, motiveFloatPair[fpi].Value);
                    }
                }

                if (instLoot != null)
                {
                    CarryPosture.PickUpCarryTarget(Actor, instLoot);
                    // Queue up the gather interaction.
                    TryPushAsContinuation(GlobalGameData.Tuning.GatherItemInteraction2, instLoot, Data.Priority);
                }
            }

            protected override int GetWaitForResponseMinutes()
            {
                return 30;
            }

            public override bool IsTargetStillValid(GameObject actor, GameObject target)
            {
                if (Priority >= Interaction.InteractionPriority.USER_DIRECTED)
                {
                    // Manual overrides everything.
                    return Utils.GetRunningInteractionPriority(target) <= Priority;
                }

                HarvestProduceableFromLivestock def = (HarvestProduceableFromLivestock)Definition;

                // Check that the target has the required buff for the interaction
                if (!BuffComponent.HasBuff(target, def.RequiredBuff))
                {
                    return false;
                }

                // Can't interrupt work or cooking
                if (!(Utils.CanBeInterruptedForSocials(target) && Utils.GetRunningInteractionPriority(target) <= Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
