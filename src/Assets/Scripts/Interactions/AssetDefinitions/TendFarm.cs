/*
 * Tends one farm dirt plot. The actor routes to the plot's routing slots and loops a tending
 * animation for a computed number of minutes. It then calls Tend on the plot and, unless it is
 * raining, rolls OnGatherBuffs. OnQueued records a Work_Item history entry for the target.
 * GetScoreMultiplier reads the latest such entry to favour plots that share a parent with the last
 * plot queued through this definition.
 */
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Farm;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using System.Collections;
using HistoryTracker = Assets.Scripts.Components.HistoryTracker;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class TendFarm : InteractionAssetDefinition
	{
		/// <summary>
		/// Applied to the tend minutes for actors with the GreenThumb trait; at 0.5, 30 minutes
		/// become 15.
		/// </summary>
		public float GreenThumbTendSpeedMultiplier = 0.5f;
		/// <summary>
		/// Used instead of the plot's own tend time when it rains and the plot is undamaged, with
		/// no haste or trait adjustment.
		/// </summary>
		public int MinutesToTendIfRaining = 5;
		public BuffIntPair[] OnGatherBuffs;
		public float SameTargetScoreMultiplier = 20f;

		protected override Interaction CreateInteractionInstance()
		{
			return new TendFarm.TendFarmInteraction();
		}

		/// <summary>
		/// Multiplies the base score by SameTargetScoreMultiplier when two conditions hold: the
		/// actor's latest Work_Item entry came from this same asset, and its target object still
		/// exists under the same parent transform as the candidate. For example, a base of 1.5
		/// becomes 30 at the default of 20.
		/// </summary>
		public override float GetScoreMultiplier(InteractionData data)
		{
			float num = base.GetScoreMultiplier(data);
			HistoryTracker.HistoryEntry latestHistoryEntry = HistoryTrackerComponent.GetLatestHistoryEntry(data.Actor,
				HistoryTracker.HistoryType.Work_Item);
			if (latestHistoryEntry != null && AssetPath.Equals(latestHistoryEntry.AssetPath))
			{
				GameObject @object = Services.ObjectManager.GetObject(latestHistoryEntry.TargetId);
				if (@object != null && @object.transform.parent == data.Target.transform.parent)
				{
					return num * SameTargetScoreMultiplier;
				}
			}

			return num;
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous = false)
		{
			FarmDirtPlotComponent component = target.GetComponent<FarmDirtPlotComponent>();
			return component != null && component.CanBeTended;
		}

		private class TendFarmInteraction : Interaction
		{
			private bool mHasTendStarted;

			public override IEnumerator Run()
			{
				TendFarm tendFarmDef = this.Definition as TendFarm;
				FarmDirtPlotComponent farmDirt = this.Target.GetComponent<FarmDirtPlotComponent>();
				yield return RouteToSlot(this.Target, farmDirt.RoutingSlots);
				if (!HasAnyExitReason)
				{
					int num = 100;
					bool isRaining =
						Services.Weather.CurrentWeatherType == WeatherDefinition.WeatherTypes.Rain;
					LoopingAnimState farmDirtAnim =
						LoopingAnimState.TendPlants;
					// Growing plots use the first-half animation only in dry weather on an
					// undamaged plot. Harvestable or withered plots use the grown animation unless
					// damaged, and other phases keep TendPlants.
					switch (farmDirt.Owner.GetCurrentGrowthPhaseType())
					{
						case GrowthPhaseType.GROWING:
							farmDirtAnim = !isRaining && !farmDirt.IsDamaged
								? LoopingAnimState.TendGrowingPlantsFirstHalf
								: LoopingAnimState.TendGrowingPlantsSecondHalf;
							break;
						case GrowthPhaseType.HARVESTABLE:
						case GrowthPhaseType.WITHERED:
							farmDirtAnim = !farmDirt.IsDamaged
								? LoopingAnimState.TendGrownPlants
								: LoopingAnimState.TendGrowingPlantsSecondHalf;
							break;
					}

					if (isRaining && !farmDirt.IsDamaged)
					{
						num = tendFarmDef.MinutesToTendIfRaining;
					}
					else
					{
						// Haste is applied first, then GreenThumb scaling rounds the result to the
						// nearest integer.
						num = MoodTrackerComponent.GetMinutesModifiedByHaste(Actor,
							farmDirt.Owner.MinutesToTend);
						if (mActorTraitComponent != null &&
						    mActorTraitComponent.HasTrait(TraitType.GreenThumb))
						{
							num = Mathf.RoundToInt((float)num * tendFarmDef.GreenThumbTendSpeedMultiplier);
						}
					}

					yield return DoLoop(num, Interaction.ExitReason.DEFAULT, OnTendLoop, farmDirtAnim, 10f);
					if (!HasAnyExitReason)
					{
						farmDirt.Tend(Actor);
						// Buffs are rolled only in dry weather, although tending still completes
						// in rain.
						if (!isRaining)
						{
							mActorBuffComponent.RollForBuffs(tendFarmDef.OnGatherBuffs);
						}

						yield break;
					}
				}
			}

			/// <summary>
			/// Called during the loop. On the first call with positive elapsed time it removes a
			/// damaged plot's child visual, once, guarded by mHasTendStarted. Motive changes are
			/// applied on every call.
			/// </summary>
			private void OnTendLoop(float elapsedTime)
			{
				if (!mHasTendStarted && 0f < elapsedTime)
				{
					FarmDirtPlotComponent component = Target.GetComponent<FarmDirtPlotComponent>();
					if (component.IsDamaged)
					{
						component.RemoveChildVisual();
					}

					mHasTendStarted = true;
				}

				ApplyMotiveChanges();
			}

			/// <summary>
			/// Writes the history entry that GetScoreMultiplier later compares against. It is
			/// written at queue time rather than on completion, so a tend that is queued and then
			/// cancelled still counts.
			/// </summary>
			public override void OnQueued()
			{
				base.OnQueued();
				HistoryTrackerComponent component = Actor.GetComponent<HistoryTrackerComponent>();
				if (component != null &&
				    component.TracksType(HistoryTracker.HistoryType.Work_Item))
				{
					HistoryTracker.HistoryEntry historyEntry = new HistoryTracker.HistoryEntry();
					historyEntry.AssetPath = Definition.AssetPath;
					historyEntry.TargetId = Utils.GetObjectId(Target);
					historyEntry.Location = Target.transform.position;
					historyEntry.TimeStamp = Services.DateTime.GameTicksElapsed;
					component.AddEntry(HistoryTracker.HistoryType.Work_Item, historyEntry);
				}
			}
		}
	}
}
