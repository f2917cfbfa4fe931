/*
 * Lets the receiver of a gift box open it and deal with what was inside. Run turns to the box,
 * plays an opening animation and effect, creates the contents at the box's spot, destroys the box,
 * picks the new object up and improves the relationship with the giver. It then pushes one
 * continuation: eating for food, equipping for equipment the actor can wear, and stocking for
 * anything else.
 */
using System;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Relationships;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class OpenAndUseGift: InteractionAssetDefinition
	{
		public ParticleSystem OpenEffect;
		public RelationshipTuning.RelChangeType RelationshipChange = RelationshipTuning.RelChangeType.PositiveLarge;

		public InteractionAssetDefinition EquipContinuation;
		public InteractionAssetDefinition EatContinuation;
		public InteractionAssetDefinition StockContinuation;

		protected override Interaction CreateInteractionInstance()
		{
			return new OpenAndUseGiftInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			GiftComponent giftComp = target.GetComponent<GiftComponent>();
			if (giftComp == null)
			{
				return false;
			}

			CharacterInstanceComponent actorComponent = actor.GetComponent<CharacterInstanceComponent>();
			// Only the character whose GUID matches the gift's Receiver may open it.
			if (actorComponent == null || actorComponent.Description.GuidId != giftComp.Receiver)
			{
				return false;
			}

			return true;
		}

		private class OpenAndUseGiftInteraction: Interaction
		{
			#region Interaction implementation
			public override IEnumerator Run()
			{
				yield return RouteTurnToFace(Target);
				if (HasAnyExitReason)
					yield break;
	
				OpenAndUseGift def = Definition as OpenAndUseGift;
				yield return PlayAnimation(OneShotAnimState.Fiddle);
				if (HasAnyExitReason)
					yield break;

				UnityEngine.Object.Instantiate(def.OpenEffect, Target.transform.position, Target.transform.rotation);

				GiftComponent gift = Target.GetComponent<GiftComponent>();
				// Giver and contents are read here because the box is destroyed below.
				Guid giver = gift.Giver;
				CatalogInfo contentCatalog = gift.Contents;

				if (contentCatalog == null)
				{
					AddExitReason(ExitReason.GENERIC_FAILURE);
					yield break;
				}

				GameObject box = Target;
				GameObject actualGift = contentCatalog.CreateNewObject(null, box.transform.position, box.transform.rotation, true);

				// The target is unlinked before the box is destroyed, so the interaction keeps no
				// reference to it.
				UnlinkTarget();
				Utils.DestroyObjectSafe(box);
				box = null;

				yield return PlayAnimation(OneShotAnimState.PickUp);
				if (HasAnyExitReason)
					yield break;

				bool picked = CarryPosture.PickUpCarryTarget(Actor, actualGift);
				if(!picked)
				{
					AddExitReason(ExitReason.GENERIC_FAILURE);
					yield break;
				}

				// The relationship improves only after a successful pick-up.
				mActorCharacterInstance.Relationships.UpdateRelationship(giver, def.RelationshipChange, def.AssetPath);

				// Food is checked first, so an item that is both food and equipment goes to
				// eating.
				if (actualGift.GetComponent<FoodDefinitionComponent>() != null)
				{
					TryPushAsContinuation(def.EatContinuation, actualGift, InteractionPriority.AUTONOMOUS_CONTINUATION);
					yield break;
				}

				EquipmentCatalogInfo equipmentInfo = contentCatalog as EquipmentCatalogInfo;
				if (equipmentInfo != null && mActorCharacterInstance.Equipment.CanEquip(equipmentInfo))
				{
					TryPushAsContinuation(def.EquipContinuation, actualGift, InteractionPriority.AUTONOMOUS_CONTINUATION);
					yield break;
				}

				TryPushAsContinuation(def.StockContinuation, actualGift, InteractionPriority.AUTONOMOUS_CONTINUATION);
			}
			#endregion
		}
	}
}
