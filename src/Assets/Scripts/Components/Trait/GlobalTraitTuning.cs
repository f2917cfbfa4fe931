/*
 * Holds trait-related tuning, meaning buff and interaction assets plus numeric thresholds and
 * multipliers, in one asset that publishes itself through a static instance once the resource
 * database loads it. TryMiserlyFindGold is its one piece of logic. For a player-faction character
 * with the Miserly trait and no current found-gold buff, it rolls against luck. On success it puts
 * the find-gold interaction next in the actor's own queue. sInstance stays null until the resource
 * database has loaded this asset.
 */
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using UnityEngine;
using TraitType = Assets.Scripts.Components.Trait.TraitType;

namespace Assets.Scripts.Components.Trait
{
    [CreateAssetMenu(fileName = "TraitTuning", menuName = "Catadel/Trait Tuning", order = 1)]
    public class GlobalTraitTuning : AssetTuningDefinition
    {
        /// <summary>
        /// Set by OnLoadedByResourceDB; if more than one asset of this type is loaded, the last one
        /// to load is kept.
        /// </summary>
        public static GlobalTraitTuning sInstance;

        [Header("Buffs")] 
        
        public BuffAssetDefinition Buff_Domestic_AteRaw;
        public BuffAssetDefinition Buff_Domestic_SleptNotInBed;
        public BuffAssetDefinition Buff_Demonic_LovesMiseryBuff;
        public BuffAssetDefinition Buff_Feral_AteRaw;
        public BuffAssetDefinition Buff_Feral_SleptOutside;
        public BuffAssetDefinition Buff_Miserly_FoundGold;
        public BuffAssetDefinition Buff_Loner_Crowded;
        public BuffAssetDefinition Buff_Loner_AllByMyself;
        public BuffAssetDefinition Buff_TreeCat_SleptLow;
        public BuffAssetDefinition Buff_BushCat_SleptHigh;
        public BuffAssetDefinition Buff_BushTreeCat_SleptWell;
        public BuffAssetDefinition Buff_FluffyCat_Comfy;
        public BuffAssetDefinition Buff_Hunter_KillingBlow;
        public BuffAssetDefinition Buff_Pacifist_EngagedInViolence;
        public BuffAssetDefinition Buff_Genius_SurroundedByIdiots;
        public BuffAssetDefinition Buff_Genius_WastedPotential;
        public BuffAssetDefinition Buff_Pessimistic_FearingTheWorst;
        public BuffAssetDefinition Buff_Pessimistic_RecentlyComforted;
        public BuffAssetDefinition Buff_StalkingTargetStunned; // Not a trait specifically, but to slow predators down so they can attack.

        [Header("Interactions")] 
        
        public InteractionAssetDefinition Interaction_Miserly_FindGold;
        public InteractionAssetDefinition Interaction_Demonic_LaughAtMisery;

        [Header("Ints")] 
        public int Loner_CrowdedTheshold = 2;
        public float Miserly_LuckMultiplier = 10.0f;
        public int Genius_IdiotIntellectThreshold = 2;
        public int Genius_IdiotsSurroundedThreshold = 2;
        public int Genius_WastedPotentialHoursInVillager = 24;
        
        public int Pessimistic_MoodThresholdForWorst;
        
        public float Brutish_DamageMultiplier = 2.0f;

        public override void OnLoadedByResourceDB()
        {
            sInstance = this;
        }

        /// <summary>
        /// Expects the actor to carry CharacterInstanceComponent, BuffComponent and
        /// InteractionQueueComponent, since none of these lookups is null-checked; non-player
        /// factions return before any trait check.
        /// </summary>
        public void TryMiserlyFindGold(GameObject actor)
        {
            var actorInstance = actor.GetComponent<CharacterInstanceComponent>();

            if (actorInstance.Description.Faction != Services.Factions.PlayerFactionType)
                return;

            TraitComponent _traits = actorInstance.Traits;
            if (_traits != null && _traits.HasTrait(TraitType.Miserly))
            {
                // While the actor holds the found-gold buff no new attempt is made, so a success
                // cannot repeat until that buff is gone.
                if (!actor.GetComponent<BuffComponent>().HasBuff(Buff_Miserly_FoundGold))
                {
                    // The chance is a percentage: a LUCK of 5 with the default multiplier of 10
                    // gives 50.
                    float _luckChance = actorInstance.Stats.GetStatValue(StatType.LUCK) * Miserly_LuckMultiplier;
                    // The integer Random.Range returns 0 through 99 and the test is inclusive, so
                    // a chance of 50 passes on 51 of 100 rolls and any chance of 99 or more always
                    // passes.
                    if (Random.Range(0,100) <= _luckChance)
                    {
                        InteractionQueueComponent _queue = actor.GetComponent<InteractionQueueComponent>();
                        // The actor is both initiator and target, and the request carries autonomy
                        // priority.
                        InteractionData _data = new InteractionData(actor, actor, Interaction.InteractionPriority.AUTONOMY);
                        _queue.AddNext(Interaction_Miserly_FindGold.CreateAndSetupInstance(_data), false);
                    }
                }
            }
        }
    }
}
