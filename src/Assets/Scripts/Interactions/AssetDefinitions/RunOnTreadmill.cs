/*
 * Has an actor run on a treadmill for a set number of minutes and then gives it a buff. The buff
 * depends on whether the actor has the Energetic trait. The target's Animator is enabled for the
 * run and disabled in OnComplete. After the loop, if the actor is still in the treadmill posture,
 * the posture's transition to standing is pushed as a continuation. GetScoreMultiplier removes the
 * interaction from scoring between hostile factions and favors Energetic actors. Test blocks
 * autonomous use for actors with any of NeverAllowedAutonomousTraits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.FactionManager;
using Trait = Assets.Scripts.Components.Trait;
using Buff = Assets.Scripts.Components.Buff;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	/// <summary>
	/// Interaction which causes a character to run on a treadmill for a set amount of time and gives them a buff after they leave
	/// </summary>
	public class RunOnTreadmill : InteractionAssetDefinition
	{
		private class RunOnTreadmillInteraction : Interaction
		{
			SlotComponent.SlotName mRoutedToSlot;
			int mRoutedToIndex = 0;
			/// <summary>
			/// Cached so OnComplete can switch the same animator off again.
			/// </summary>
			Animator mTargetAnimator = null;
			public override IEnumerator Run()
			{
				RunOnTreadmill def = Definition as RunOnTreadmill;
				
				// UnityEngine.Random.Range with int arguments excludes the upper bound, so the
				// defaults give 30 to 59 minutes.
				int runMinutes = UnityEngine.Random.Range(def.RunMinutesMin, def.RunMinutesMax);
				if (TraitComponent.HasTrait(Actor, Trait.TraitType.Energetic))
				{
					// Energetic actors skip the random range and always run RunMinutesEnergetic
					// minutes.
					runMinutes = def.RunMinutesEnergetic;
				}

				mTargetAnimator = Target.GetComponentInChildren<Animator>();
				if(mTargetAnimator != null)
                {
					mTargetAnimator.enabled = true;
                }

				yield return DoLoop(runMinutes,
					ExitReason.SUCCESS | ExitReason.USER_CANCELLED | ExitReason.HIGHER_PRIORITY_NEXT | ExitReason.GENERIC_FAILURE | ExitReason.MOTIVE_STRESS_EXIT,
					OnRunningLoop);

				//duration complete, apply a buff based on trait
				if(mActorTraitComponent != null && mActorTraitComponent.HasTrait(Trait.TraitType.Energetic))
                {
					mActorBuffComponent.AddBuff(def.SpecialBuff);
                }
				else
                {
					mActorBuffComponent.AddBuff(def.GenericBuff);
                }

				//transition back to idle
				PostureComponent postureComponent = Actor.GetComponent<PostureComponent>();
				// The transition is pushed only when the actor is still in the treadmill posture.
				// The exit reasons recorded by the loop are cleared first.
				if(postureComponent != null && postureComponent.CurrentPostureType == PostureType.RUNNING_ON_TREADMILL)
                {
					ClearExitReasons();
					TryPushAsContinuation(postureComponent.CurrentPosture.GetTransitionToStanding());
                }
			}

			protected override void OnComplete()
			{
				if (mTargetAnimator != null)
				{
					mTargetAnimator.enabled = false;
					mTargetAnimator = null;
				}
			}

			void OnRunningLoop(float elapsedTime)
			{
				// Motive changes are applied while the loop runs, through OnRunningLoop.
				ApplyMotiveChanges();
			}
		}

		public int RunMinutesMin = 30;
		public int RunMinutesMax = 60;
		/// <summary>
		/// Minutes used instead of the random range for Energetic actors.
		/// </summary>
		public int RunMinutesEnergetic = 120;

		public Buff.BuffAssetDefinition GenericBuff;
		public Buff.BuffAssetDefinition SpecialBuff;

		public float EnergeticScoreMultiplier = 1.5f;

		public TraitType[] NeverAllowedAutonomousTraits;

		/// <summary>
		/// Gets the score multiplier of this interaction.
		/// </summary>
		/// <param name="data">Data used to get the score multiplier.</param>
		/// <returns>Score multiplier; 0 means we are unable to run this interaction.</returns>
		public override float GetScoreMultiplier(InteractionData data)
    	{
			FactionType factionType = Services.Factions.GetFaction(data.Actor);
			FactionType targetFactionType = Services.Factions.GetFaction(data.Target);
			// Returning 0 means the interaction is unavailable when the actor's faction is hostile
			// to the target's.
			if (Services.Factions.GetFactionReaction(factionType, targetFactionType) == FactionReaction.HOSTILE)
			{
				return 0;
			}

			float multiplier = 1f;
			TraitComponent traitComponent = data.Actor.GetComponent<CharacterInstanceComponent>().Traits;
			if (traitComponent != null && traitComponent.HasTrait(TraitType.Energetic))
			{
				// Example: with the default 1.5, an Energetic actor scores 1.5 and any other actor
				// 1.
				multiplier *= EnergeticScoreMultiplier;
			}

			return multiplier;
		}

		protected override Interaction CreateInteractionInstance()
		{
			return new RunOnTreadmillInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			// Player-directed use is never blocked by traits; only autonomous use checks the list.
			if(isAutonomous && TraitComponent.HasAnyTrait(actor, NeverAllowedAutonomousTraits))
            {
				return false;
            }
			return true;
		}
	}
}
