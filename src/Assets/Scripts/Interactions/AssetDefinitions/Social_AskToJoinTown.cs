/*
 * Defines a social in which a character invites a best friend from outside the player faction to
 * join the town. Test requires that the target is not already in the player faction, that the pair
 * is Best_Friend and that player-controlled characters are fewer than MaxPopulation. Success
 * queues a self-targeted become-playable interaction next on the target.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class Social_AskToJoinTown : SocialA
	{
		protected override Interaction CreateInteractionInstance()
		{
			return new Social_AskToJoinTownInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			if (Services.Factions.GetFaction(target) == Services.Factions.PlayerFactionType)
			{
				return false;
			}

			RelationshipTuning.RelationshipType relationshipType = RelationshipComponent.GetRelationshipType(actor, target);

			if (relationshipType != RelationshipTuning.RelationshipType.Best_Friend)
			{
				return false;
			}
			// With MaxPopulation 10 and 10 player-controlled characters the social is unavailable;
			// at 9 it passes this gate.
			if (Services.CharacterManager.NumPlayerControlledCharacters >= Services.LevelTuning.MaxPopulation)
			{
				return false;
			}
			return base.Test(actor, target, isAutonomous);
		}

		private class Social_AskToJoinTownInteraction : SocialA.SocialAInteraction
		{
			protected override void OnSocialSuccessful()
			{
				InteractionAssetDefinition becomePlayableCharacterInteraction = GlobalGameData.Tuning.BecomePlayableCharacterInteraction;
				var data = new InteractionData(Target, Target, Interaction.InteractionPriority.USER_DIRECTED);
				Interaction interaction = becomePlayableCharacterInteraction.CreateAndSetupInstance(data);
				Target.GetComponent<InteractionQueueComponent>().AddNext(interaction, false);
			}

			/// <summary>
			/// Only the faction and population limits are rechecked here, not the Best_Friend
			/// relationship.
			/// </summary>
			public override bool IsTargetStillValid(GameObject actor, GameObject target)
			{
				if (Services.Factions.GetFaction(target) == Services.Factions.PlayerFactionType)
				{
					return false;
				}
				if (Services.CharacterManager.NumPlayerControlledCharacters >= Services.LevelTuning.MaxPopulation)
				{
					return false;
				}
				return true;
			}
		}
	}
}
