/*
 * Has one character revive a friendly, knocked-out character. Test requires the target to be
 * someone other than the actor, in a DyingOnGroundPosture, friendly to the actor, and below
 * HealthAddedAfterRevive health. Autonomous use also requires one of AutonomousReviveTraits. Run
 * faces the target and loops for the revive time, adjusted by haste, checking each tick that the
 * target is still knocked out. After an uninterrupted loop it adds health to the target.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Trait = Assets.Scripts.Components.Trait;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	/// <summary>
	/// Interaction which causes a character to revive knocked out characters
	/// </summary>
	public class ReviveKnockedOut : InteractionAssetDefinition
	{
		private class ReviveKnockedOutInteraction : Interaction
		{
			public override IEnumerator Run()
			{
				ReviveKnockedOut def = Definition as ReviveKnockedOut;

				yield return RouteTurnToFace(Target);
				if(HasAnyExitReason)
				{
					yield break;
				}

				// The configured minutes are adjusted by the actor's haste before the loop.
				int adjustedMinutesRevive = MoodTrackerComponent.GetMinutesModifiedByHaste(Actor, def.ReviveTimeInMinutes);

				// OnTryRevive runs during the loop and records a failure as soon as the target is
				// gone or no longer knocked out.
				yield return DoLoop(adjustedMinutesRevive, ExitReason.DEFAULT, OnTryRevive, LoopingAnimState.Forage);

				if (HasAnyExitReason)
				{
					yield break;
				}

				if(Target != null)
				{
					MotiveComponent targetMotive = Target.GetComponent<MotiveComponent>();
					if(targetMotive != null)
                    {
						// Health is added only after the loop finished without an exit reason.
						targetMotive.ModifyMotive(Motive.HEALTH, def.HealthAddedAfterRevive);
					}
				}
			}

			void OnTryRevive(float elapsedTime)
			{
				if(Target == null)
				{
					AddExitReason(ExitReason.GENERIC_FAILURE);
                }

				DyingOnGroundPosture knockOutPosture = PostureComponent.GetCurrentPosture(Target) as DyingOnGroundPosture;
				if(knockOutPosture == null)
				{
					AddExitReason(ExitReason.GENERIC_FAILURE);
				}
			}
		}

        /// <summary>
        /// Base revive duration in minutes, adjusted by haste at run time.
        /// </summary>
        public int ReviveTimeInMinutes = 120;
        /// <summary>
        /// Health granted on success; Test also uses it as the threshold below which a target can
        /// be revived.
        /// </summary>
        public float HealthAddedAfterRevive = 10;

        public Trait.TraitType[] AutonomousReviveTraits;
		protected override Interaction CreateInteractionInstance()
		{
			return new ReviveKnockedOutInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			if (actor == target)
			{
				return false;
			}

			DyingOnGroundPosture knockOutPosture = PostureComponent.GetCurrentPosture(target) as DyingOnGroundPosture;
			if (knockOutPosture == null)
			{
				return false;
			}

			if (isAutonomous)
			{
				if (!TraitComponent.HasAnyTrait(actor, AutonomousReviveTraits))
				{
					return false;
				}
			}

			if (Services.Factions.GetFactionReaction(actor, target) != FactionManager.FactionReaction.FRIENDLY)
			{
				return false;
			}

            MotiveComponent motiveComponent = target.GetComponent<MotiveComponent>();
            // A missing health value reads as 0. Example: with the default 10, a target at 4
            // health can be revived, while one at 10 cannot.
            if (motiveComponent == null || motiveComponent.GetMotiveValue(Motive.HEALTH, 0) >= HealthAddedAfterRevive)
            {
                return false;
            }

            return true;
		}
	}
}
