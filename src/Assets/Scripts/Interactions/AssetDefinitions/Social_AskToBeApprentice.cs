/*
 * Defines a social in which a villager asks a character they have met to take them on as an
 * apprentice. Test and IsTargetStillValid both ask the target's profession whether the actor's
 * character Guid can be added as an apprentice. On success the actor is queued a USER_DIRECTED
 * profession-change interaction. It aims at the profession linked to the target's current one and
 * records the target's Guid as master.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class Social_AskToBeApprentice : SocialA
	{
		protected override Interaction CreateInteractionInstance()
		{
			return new Social_AskToBeApprenticeInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			if (!RelationshipComponent.HasMet(actor, target, out RelationshipTuning.RelationshipType _))
			{
				return false;
			}

			// Checked before the apprentice test, so an actor with any profession other than
			// Villager never reaches CanAddApprentice.
			if (actor.GetComponent<CharacterInstanceComponent>().Profession.CurrentProfessionType !=
			    Components.Professions.ProfessionType.Villager)
			{
				return false;
			}

			var characterInstanceComponent = target.GetComponent<CharacterInstanceComponent>();
			Guid characterGuid = Utils.GetCharacterGuid(actor);
			if (!characterInstanceComponent.Profession.CanAddApprentice(characterGuid))
			{
				return false;
			}

			return base.Test(actor, target, isAutonomous);
		}

		private class Social_AskToBeApprenticeInteraction : SocialA.SocialAInteraction
		{
			protected override void OnSocialSuccessful()
			{
				// The profession change is the actor's own self-targeted interaction, put next in
				// the actor's queue, so the switch happens as a follow-up to the social rather
				// than inside it.
				InteractionAssetDefinition changeProfession = GlobalGameData.Tuning.ChangeProfession2;
				var data = new InteractionData(Actor, Actor, Interaction.InteractionPriority.USER_DIRECTED);
				ChangeProfession.ChangeProfessionInteraction interactionInstance =
					changeProfession.CreateAndSetupInstance(data) as ChangeProfession.ChangeProfessionInteraction;
				var characterInstanceComponent = Target.GetComponent<CharacterInstanceComponent>();
				interactionInstance.DesiredDefinition =
					characterInstanceComponent.Profession.CurrentProfessionTuning.LinkedProfession;
				interactionInstance.MasterId = characterInstanceComponent.Description.GuidId;
				Actor.GetComponent<InteractionQueueComponent>().AddNext(interactionInstance, false);
			}

			public override bool IsTargetStillValid(GameObject actor, GameObject target)
			{
				var characterInstanceComponent = target.GetComponent<CharacterInstanceComponent>();
				Guid characterGuid = Utils.GetCharacterGuid(actor);
				if (!characterInstanceComponent.Profession.CanAddApprentice(characterGuid))
				{
					return false;
				}
				return true;
			}
		}
	}
}
