/*
 * Drives a character to repair a fully built, damaged building, or to work on the building's
 * requested upgrade. Run routes to one of the building's construction slots and then loops the
 * construct animation, calling OnRepairLoop each tick until one of the listed exit reasons is set.
 * Each tick turns elapsed time, the actor's mood haste and the definition's speed multiplier into
 * work. That work goes to upgrade progress when the upgrade component accepts it, and to health
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Abilities.AssetDefinitions;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	/// <summary>
	/// Interaction which causes a character to repair dameged buildings
	/// </summary>
	public class RepairObject : InteractionAssetDefinition
	{
		private class RepairObjectInteraction : Interaction
		{
			BuildingComponent mBuilding;
			float mRepairSpeedMultiplier = 1;
			bool mStartedInStressExit;
			float mRepairRemainder;

			public override IEnumerator Run()
			{
				mBuilding = Target.GetComponent<BuildingComponent>();
				
				// Missing slots are only logged, and routing is still attempted with them.
				if(mBuilding.ConstructionRoutingSlots == null || mBuilding.ConstructionRoutingSlots.Length == 0)
				{
					Debug.LogError("Building " + Target + " Has no routing slots tuned.");
				}

				yield return RouteToSlot(Target, mBuilding.ConstructionRoutingSlots);
				
				if(HasAnyExitReason)
				{
					yield break;
				}

				RepairObject repairDef = Definition as RepairObject;

				// Stored so that an actor who is already stressed when work starts is not sent
				// away at once; only a change into stress during the repair ends it.
				mStartedInStressExit = ShouldStressExit();

				mRepairSpeedMultiplier = repairDef.RepairSpeedMultiplier;

				yield return DoLoop(-1,
					ExitReason.SUCCESS | ExitReason.USER_CANCELLED | ExitReason.HIGHER_PRIORITY_NEXT | ExitReason.GENERIC_FAILURE | ExitReason.MOTIVE_STRESS_EXIT,
					OnRepairLoop,
					LoopingAnimState.ConstructBuilding);

				// A building repaired to full health loses its completely scratched flag.
				if(!mBuilding.HasBeenDamaged() && mBuilding.IsCompletelyScratched)
                {
					mBuilding.IsCompletelyScratched = false;
                }
			}

			void OnRepairLoop(float elapsedTime)
			{
				ApplyMotiveChanges();

				float moodModifier = 1;
				if(mActorMoodTrackerComponent != null && mActorMoodTrackerComponent.CurrentMoodBand != null)
				{
					moodModifier += mActorMoodTrackerComponent.CurrentMoodBand.HasteModifier;
				}
				// Worked example: 0.5 seconds elapsed, a haste modifier of 0.2 and a multiplier of
				// 2 give 0.5 × 1.2 × 2 = 1.2 units of work.
				float repairAmount = elapsedTime * moodModifier * mRepairSpeedMultiplier;
				GrantActorExperience(repairAmount);
				if(mBuilding != null)
                {
					// A requested upgrade is worked on the same way: its progress fills the health the upgrade added.
					UpgradeableComponent upgradeable = Target.GetComponent<UpgradeableComponent>();
					// If IncrementProgress returns false, the work is applied to health instead.
					// The upgrade is applied once progress reaches its tuned minutes.
					if(upgradeable != null && upgradeable.IncrementProgress(repairAmount))
					{
						UpgradeObjectAbility upgrade = upgradeable.GetRequestedUpgradeTuning();
						if(upgradeable.UpgradeProgress >= upgrade.UpgradeMinutes)
						{
							upgrade.ApplyUpgrade(Target);
						}
					}
					else
					{
						// Health is stored as an integer, so the fractional part carries over in
						// mRepairRemainder. For example, health 40 with remainder 0.7 and 1.2 work
						// gives 41.9, which stores 41 and keeps 0.9.
						float totalHealth = mBuilding.GetHealthValue() + mRepairRemainder + repairAmount;
						int newHealthValue = Mathf.FloorToInt(totalHealth);
						mRepairRemainder = totalHealth - newHealthValue;
						mBuilding.SetHealthValue(newHealthValue);
					}
					// Success is checked after both the upgrade path and the health path.
					if(!mBuilding.HasBeenDamaged())
                    {
						AddExitReason(ExitReason.SUCCESS);
						return;
                    }

					if(!mStartedInStressExit && ShouldStressExit())
                    {
						AddExitReason(ExitReason.MOTIVE_STRESS_EXIT);
						return;
                    }
                }
				else
                {
					Debug.LogError("mBuilding became null in the middle of repairing. This should never happen? Interaction: " + GetDebugInfo());
					AddExitReason(ExitReason.GENERIC_FAILURE);
				}
			}
		}

		/// <summary>
		/// Creates a repair interaction
		/// </summary>
		/// <returns>The new interaction</returns>
		protected override Interaction CreateInteractionInstance()
		{
			return new RepairObjectInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			//test if object needs repair
			BuildingComponent buildingComponent = target.GetComponent<BuildingComponent>();
			// Only completed buildings that have been damaged can be repaired.
			if(buildingComponent == null)
			{
				return false;
			}
			if(!buildingComponent.IsConstructionComplete())
            {
				return false;
            }
			if(!buildingComponent.HasBeenDamaged()) {
				return false;
			}
			return true;
		}

		public BuffIntPair[] OnRepairBuffs;
		/// <summary>
		/// This value replaces the interaction's initial multiplier of 1 once routing succeeds.
		/// </summary>
		public float RepairSpeedMultiplier = 2;
	}
}
