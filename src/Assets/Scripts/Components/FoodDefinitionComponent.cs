/*
 * Describes a food item's flags, scores how much an actor wants to eat it and applies the effects
 * of eating it. GetEatScore returns a flat mismatch value when the actor's Domestic or Feral trait
 * conflicts with the food. Otherwise it returns BaseScore lowered once for each matching entry in
 * the actor's food history. OnEat grants trait buffs, records the meal in that history, adds or
 * removes the boring-diet buff by counting matching entries, and finally rolls OnEatBuffs. Both
 * methods assume the actor has a CharacterInstanceComponent, and OnEat also assumes a
 * BuffComponent.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using UnityEngine;


namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class FoodDefinitionComponent : MonoBehaviour
	{
		/// <summary>
		/// Bit flags combined on one food; Unknown is zero, so HasFlag(Unknown) is true for every
		/// food.
		/// </summary>
		[Flags]
		public enum FoodFlags
		{
			Unknown = 0,
			Raw = 1 << 0, 
			Cooked = 1 << 1, 
			Meat = 1 << 2,
			Vegetable = 1 << 3,
		}

		[FlagsChecklist((typeof(FoodFlags)))]
		public FoodFlags Flags;

		public float FoodMismatchScoreMultiplier = 0.5f;
		public float BaseScore = 1.0f;
		public BuffIntPair[] OnEatBuffs;
		public bool HasFlag(FoodFlags flag)
		{
			// True only when every bit of flag is set, so for Raw | Meat both must be present.
			return ((Flags & flag) == flag);
		}
		

		public float GetEatScore(GameObject actor)
		{
			TraitComponent traits = actor.GetComponent<CharacterInstanceComponent>().Traits;
			if (traits != null)
			{
				//Some traits may like or dislike particular types of food. We can modify this score to reflect that.
				if ((traits.HasTrait(TraitType.Domestic) && !HasFlag(FoodFlags.Cooked)) || (traits.HasTrait(TraitType.Feral) && !HasFlag(FoodFlags.Raw)))
				{
					// Returned as the whole score rather than multiplied into BaseScore, and
					// history is skipped: a Domestic actor scores 0.5 for any uncooked food.
					return FoodMismatchScoreMultiplier;
				}
			}
			
			float score = BaseScore;
			
			HistoryTrackerComponent historyComponent = actor.GetComponent<HistoryTrackerComponent>();
			if (historyComponent != null)
			{
				string assetPath = Services.Catalog.GetCatalog(this.gameObject).AssetPath;
				//Check if we've eaten this same food recently. If we have, it isn't as appetizing.
				List<HistoryEntry> foodHistory = historyComponent.GetHistory(HistoryType.Food);
				if (foodHistory != null)
				{
					foreach (HistoryEntry entry in foodHistory)
					{
						if (assetPath.Equals(entry.AssetPath))
						{
							// Each matching entry costs 0.25 with no floor: with BaseScore 1,
							// three past meals of this asset give 0.25 and five give -0.25.
							score -= 0.25f;
						}
					}
				}
			}

			return score;
		}
		
		public void OnEat(GameObject actor)
		{
			//We've eaten. Check for buffs, and gain the appropriate ones.
			TraitComponent traits = actor.GetComponent<CharacterInstanceComponent>().Traits;
			if (traits != null)
			{
				// Domestic actors get their buff for any food not flagged Cooked, Feral actors for
				// food flagged Raw; only one applies, and Domestic is checked first.
				if (traits.HasTrait(TraitType.Domestic) && !HasFlag(FoodDefinitionComponent.FoodFlags.Cooked))
				{
					BuffComponent buffComponent = actor.GetComponent<BuffComponent>();
					buffComponent.AddBuff(GlobalTraitTuning.sInstance.Buff_Domestic_AteRaw);
				}
				else if (traits.HasTrait(TraitType.Feral) && HasFlag(FoodDefinitionComponent.FoodFlags.Raw))
				{
					BuffComponent buffComponent = actor.GetComponent<BuffComponent>();
					buffComponent.AddBuff(GlobalTraitTuning.sInstance.Buff_Feral_AteRaw);
				}
			}

			BuffComponent buffComponent2 = actor.GetComponent<BuffComponent>();
			
			HistoryTrackerComponent historyComponent = actor.GetComponent<HistoryTrackerComponent>();
			if (historyComponent != null && historyComponent.TracksType(HistoryType.Food))
			{
				string assetPath = Services.Catalog.GetCatalog(this.gameObject).AssetPath;
				
				// The entry is added before counting, so the count below includes this meal.
				HistoryEntry newEntry = new HistoryEntry();
				newEntry.AssetPath = assetPath;
				newEntry.TargetId = Utils.GetObjectId(this.gameObject);
				newEntry.TimeStamp = Services.DateTime.GameTicksElapsed;
				historyComponent.AddEntry(HistoryType.Food, newEntry);
				
				List<HistoryEntry> foodHistory = historyComponent.GetHistory(HistoryType.Food);
				if (foodHistory != null)
				{
					int matches = 0;
					foreach (HistoryEntry entry in foodHistory)
					{
						if (assetPath.Equals(entry.AssetPath))
						{
							matches++;
						}
					}

					// Strictly greater: with MinEatSameBeforeBoringDiet of 2, the third matching
					// entry adds the buff. Null traits skip the buff as well.
					if (matches > GlobalGameData.Tuning.MinEatSameBeforeBoringDiet)
					{
						//This is just one more monotonous meal. Gluttons aren't affected
						if (traits != null && !traits.HasTrait(TraitType.Glutton))
						{
							buffComponent2.AddBuff(GlobalGameData.Tuning.BoringDietBuff);
						}
					}
					else
					{
						//variety's the spice of life!
						buffComponent2.RemoveBuff(GlobalGameData.Tuning.BoringDietBuff);
					}
				}
				
			}
			
			// Runs for every meal, whatever the traits or history.
			buffComponent2.RollForBuffs(OnEatBuffs);
		}
	}
}
