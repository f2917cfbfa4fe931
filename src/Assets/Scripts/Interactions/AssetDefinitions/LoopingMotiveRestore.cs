/*
 * Keeps an actor at a target, playing a looping animation while advertised motives change at a
 * steady per-minute rate, until the main motive is full. Run first routes to a slot or reserves
 * the target, turns each nonzero advertised grant into a per-minute gain, then hands OnLoop to
 * DoLoop. OnLoop accumulates elapsed minutes, applies the gains, strips RemovedBuffs once the buff
 * threshold is reached and signals success. After the loop, AddedBuffs are rolled if that same
 * threshold was reached.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Professions;
using static Assets.Scripts.Components.SlotComponent;
using Assets.Scripts.Components.Trait;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class LoopingMotiveRestore : InteractionAssetDefinition
	{
		#region public variables

		public float MinLoopMinutes = 15;
		public float MinutesBeforeRemoveBuffs = 10;

		public TraitType[] RequiredTraitsForAutonomous = null;

		public LoopingAnimState LoopAnimation;
		public Motive MainMotiveToRestore;
		public SlotName[] RoutingSlots = null;

		public BuffAssetDefinition[] RemovedBuffs = null;
		public BuffIntPair[] AddedBuffs = null;
		#endregion

		#region InteractionAssetDefinition overrides

		public override InteractionTestResult ComprehensiveTest(InteractionData data)
		{
			// Below FORCED priority, an actor lacking every listed trait fails. Forced requests,
			// and empty or null trait lists, skip this check.
			if (data.Priority < Interaction.InteractionPriority.FORCED)
			{
				if (RequiredTraitsForAutonomous != null && RequiredTraitsForAutonomous.Length > 0 && !data.Actor.HasAnyTrait(RequiredTraitsForAutonomous))
				{
					return new InteractionTestResult(this, data, false);
				}
			}

			return base.ComprehensiveTest(data);
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			// Targets without a BuildingComponent always pass; only unfinished buildings are
			// refused.
			BuildingComponent targetBuildingComponent = target.GetComponent<BuildingComponent>();
			if (targetBuildingComponent != null && !targetBuildingComponent.IsConstructionComplete())
			{
				return false;
			}

			return true;
		}
		#endregion

		protected override Interaction CreateInteractionInstance()
		{
			return new LoopingMotiveRestoreInteraction();
		}

		#region internal classes
		private class LoopingMotiveRestoreInteraction : Interaction
		{
			#region Interaction overrides

			private List<MotiveFloatPair> mMotiveGainsPerMinute;
			private float mElapsedMinutes;
			private float mMinLoopMinutes;
			private float mMinBeforeRemoveBuffs;
			private Motive mMotiveCheckedForFull;

			public override IEnumerator Run()
			{
				LoopingMotiveRestore def = Definition as LoopingMotiveRestore;

				if(def.RoutingSlots != null && def.RoutingSlots.Length > 0)
				{
					yield return RouteToSlot(Target, def.RoutingSlots);
				}
				else if (!ReserveTarget()) 
				{
					AddExitReason(ExitReason.FAILED_TO_RESERVE);
				}

				if (HasAnyExitReason)
					yield break;

				// Because elapsed time starts at MinLoopMinutes, the minimum is met from the first
				// tick. With the defaults 15 and 10 the buff threshold is met too, so RemovedBuffs
				// go on the first tick and AddedBuffs are always rolled afterwards.
				mElapsedMinutes = def.MinLoopMinutes; // we want the motive update to occur the first frame
				mMinBeforeRemoveBuffs = def.MinutesBeforeRemoveBuffs;

				mMotiveGainsPerMinute = new List<MotiveFloatPair>();
				foreach( MotiveAdvertisement advertisement in def.AdvertisedMotives )
				{
					if(advertisement.GrantedValue != 0)
					{
						MotiveFloatPair motiveGainPerMinute = new MotiveFloatPair();
						motiveGainPerMinute.Motive = advertisement.Motive;
						// For example, a GrantedValue of 120 gives 2 per minute, and a tick of 0.5
						// minutes then adds 1.
						motiveGainPerMinute.Value = advertisement.GrantedValue / 60.0f; // convert to per minute

						if (motiveGainPerMinute.Motive == Motive.DRYNESS && motiveGainPerMinute.Value < 0 && Actor.HasTrait(TraitType.Fluffy))
						{
							// Really bad hack to make Fluffies need to refill their water extra
							motiveGainPerMinute.Value *= 2.0f;
						}

						mMotiveGainsPerMinute.Add(motiveGainPerMinute);
					}
				}

				mMotiveCheckedForFull = def.MainMotiveToRestore;
				mMinLoopMinutes = def.MinLoopMinutes;
				yield return DoLoop(-1, ExitReason.DEFAULT, OnLoop, def.LoopAnimation); 

				if(mElapsedMinutes >= mMinBeforeRemoveBuffs)
				{
					mActorBuffComponent.RollForBuffs(def.AddedBuffs);
				}
			}

			private void OnLoop(float minutesDelta)
			{
				mElapsedMinutes += minutesDelta;

				// change motives
				bool motiveChecked = true;
				foreach (MotiveFloatPair motiveChange in mMotiveGainsPerMinute)
				{
					MotiveIntensityPair motiveData = mActorMotiveComponent.GetMotiveData(motiveChange.Motive);
					if (motiveData != null)
					{
						motiveData.ChangeValue(motiveChange.Value * minutesDelta);

						if (motiveChange.Motive == mMotiveCheckedForFull)
						{
							if (motiveData.Value < motiveData.MaxValueWithOverride)
							{
								// not full
								motiveChecked = false;
							}
						}
					}
				}

				// RemoveBuff runs on every tick past the threshold, not just once.
				if(mElapsedMinutes >= mMinBeforeRemoveBuffs)
				{
					LoopingMotiveRestore def = Definition as LoopingMotiveRestore;
					if(def.RemovedBuffs != null)
					{
						foreach(BuffAssetDefinition buff in def.RemovedBuffs)
						{
							mActorBuffComponent.RemoveBuff(buff);
						}
					}
				}

				if (motiveChecked && mElapsedMinutes >= mMinLoopMinutes)
				{
					AddExitReason(ExitReason.SUCCESS);
				}
			}

			/// <summary>
			/// Motives are changed tick by tick in OnLoop instead.
			/// </summary>
			protected override void ApplyMotiveChanges()
			{
				// Do nothing!
			}
			#endregion
		}
		#endregion
	}
}
