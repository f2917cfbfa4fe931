/*
 * Defines a brag social that a Shallow actor uses on a character they have met, about one
 * configured topic. Test compares actor and target on that topic and requires the actor to lead by
 * at least MinDiff before deferring to base.Test. On success the actor alone receives BragBuff.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class Social_Brag : SocialA
	{
		/// <summary>
		/// Unknown, and any value without a case in Test, makes Test log a warning and fail.
		/// </summary>
		public enum BragTopic
		{
			Unknown,
			Strength,
			Intelligence,
			House
		}

		[Header("Brag Specific Tuning")]
		public BragTopic Topic;
		/// <summary>
		/// Minimum lead the actor needs over the target; with the default 2, strength 7 against 5
		/// passes and 7 against 6 fails.
		/// </summary>
		public int MinDiff = 2;

		public BuffAssetDefinition BragBuff;

		protected override Interaction CreateInteractionInstance()
		{
			return new Social_BragInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			if (!SharedSocialTests(actor, target))
			{
				return false;
			}

			var characterInstanceComponent = actor.GetComponent<CharacterInstanceComponent>();
			if (characterInstanceComponent.Traits == null || !characterInstanceComponent.Traits.HasTrait(TraitType.Shallow))
			{
				return false;
			}

			RelationshipComponent relationships = characterInstanceComponent.Relationships;
			if (relationships == null)
			{
				return false;
			}

			// The actor's record of the target is looked up by the target's character Guid; a null
			// record or one lacking HAS_MET means the two have not met.
			var relationship = relationships.GetRelationship(Utils.GetCharacterGuid(target), false);
			if (relationship == null || !relationship.HasFlag(Components.Relationships.RelationshipFlags.HAS_MET))
			{
				return false;
			}

			var characterInstanceComponent2 = target.GetComponent<CharacterInstanceComponent>();
			StatisticComponent statisticComponent = characterInstanceComponent2.Stats;
			StatisticComponent statisticComponent2 = characterInstanceComponent.Stats;
			switch (Topic)
			{
				case BragTopic.Strength:
					// Actor minus target: actor STRENGTH 5 against target 4 gives a lead of 1,
					// below the default MinDiff of 2, so the test fails.
					if (statisticComponent2.GetStatValue(StatType.STRENGTH) - statisticComponent.GetStatValue(StatType.STRENGTH) < MinDiff)
					{
						return false;
					}
					break;
				case BragTopic.Intelligence:
					if (statisticComponent2.GetStatValue(StatType.INTELLECT) - statisticComponent.GetStatValue(StatType.INTELLECT) < MinDiff)
					{
						return false;
					}
					break;
				case BragTopic.House:
					{
						GameObject ownedItem = characterInstanceComponent.GetOwnedItem(Components.OwnableObjectComponent.OwnershipType.House);
						GameObject ownedItem2 = characterInstanceComponent2.GetOwnedItem(Components.OwnableObjectComponent.OwnershipType.House);
						// The actor must own a house to brag about it. A target with no house
						// counts as beaten without comparison, while two houses are compared by
						// TownPopularityContribution.
						if (ownedItem == null)
						{
							return false;
						}
						if (ownedItem2 != null)
						{
							BuildingComponent component = ownedItem.GetComponent<BuildingComponent>();
							BuildingComponent component2 = ownedItem2.GetComponent<BuildingComponent>();
							if (component.TownPopularityContribution - component2.TownPopularityContribution < MinDiff)
							{
								return false;
							}
						}
						break;
					}
				default:
					Debug.LogWarning("Unknown brag topic " + Topic);
					return false;
			}

			return base.Test(actor, target, isAutonomous);
		}

		private class Social_BragInteraction : SocialA.SocialAInteraction
		{
			protected override void OnSocialSuccessful()
			{
				Social_Brag socialBrag = Definition as Social_Brag;
				mActorBuffComponent.AddBuff(socialBrag.BragBuff);
				base.OnSocialSuccessful();
			}
		}
	}
}
