/*
 * Lets an actor who is out of combat join a fight that involves members of its own faction. Test
 * passes when some same-faction combatant stands inside the window between DefendStopDistance and
 * MaxDistanceForDefense. Run then picks the nearest same-faction combatant, with no distance
 * limit, and pushes the Continuation interaction as a chase toward it. Through
 * ShouldKeepChasingTarget, the chase goes on only while its target stays in combat.
 */
using System.Collections;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.FactionManager;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class HelpCitizenInCombat: InteractionAssetDefinition
	{
		#region public variables
		public float MaxDistanceForDefense = 100;
		public float DefendStopDistance = 5;

		public InteractionAssetDefinition Continuation;
		#endregion

		#region public functions
		/// <summary>
		/// Both bounds are exclusive. With the defaults 5 and 100, a member 50 away counts, but
		/// members at exactly 5 or 100, or closer than 5, do not. Returns on the first match, and
		/// returns false when nobody in combat shares the actor's faction.
		/// </summary>
		public bool IsSameFactionMemberInCombat(GameObject actor, float distanceMin, float distanceMax)
		{
			FactionType faction = Services.Factions.GetFaction(actor);
			Vector3 position = actor.transform.position;
			foreach (long objectID in Services.Combat.GetMembersInCombat())
			{
				if (Services.Factions.GetFaction(objectID) == faction)
				{
					GameObject possibleCombatant = Services.CharacterManager.GetCharacter(objectID);
					if (possibleCombatant != null)
					{
						float dist = Vector3.Distance(position, possibleCombatant.transform.position);
						if (dist > distanceMin && dist < distanceMax)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public GameObject GetClosestFactionMemberInCombat(GameObject actor)
		{
			long actorID = Utils.GetObjectId(actor);
			FactionType faction = Services.Factions.GetFaction(actorID);
			float smallestDistance = float.MaxValue;
			GameObject closestCombatant = null;
			foreach (long objectID in Services.Combat.GetMembersInCombat())
			{
				if(actorID != objectID)
				{
					if(Services.Factions.GetFaction(objectID) == faction)
					{
						GameObject possibleCombatant = Services.CharacterManager.GetCharacter(objectID);
						if(possibleCombatant != null)
						{
							float dist = Vector3.Distance(actor.transform.position, possibleCombatant.transform.position);
							// Ties keep the first member found, since only a strictly smaller
							// distance replaces the current pick. Null comes back when no one
							// qualifies.
							if(dist < smallestDistance)
							{
								smallestDistance = dist;
								closestCombatant = possibleCombatant;
							}
						}
					}
				}
			}
			return closestCombatant;
		}
		#endregion

		#region InteractionAssetDefinition implementation
		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			// An actor already fighting is never offered this interaction.
			if (Services.Combat.IsInCombat(actor))
			{
				return false;
			}

			return IsSameFactionMemberInCombat(actor, DefendStopDistance, MaxDistanceForDefense);
		}

		public static bool ShouldKeepChasingTarget(GameObject actor, GameObject target)
		{
			// Ignores the actor: the chase lasts as long as the chased character stays in combat.
			return Services.Combat.IsInCombat(target);
		}
		#endregion

		#region InteractionAssetDefinition implementation
		protected override Interaction CreateInteractionInstance()
		{
			return new HelpCitizenInCombatInteraction();
		}
		#endregion

		#region internal classes
		private class HelpCitizenInCombatInteraction: Interaction
		{
			#region Interaction implementation
			public override IEnumerator Run()
			{
				HelpCitizenInCombat helpDef = Definition as HelpCitizenInCombat;
				GameObject target = helpDef.GetClosestFactionMemberInCombat(Actor);
				if (target != null)
				{
					InteractionData newInteractionData = new InteractionData(Actor, target, Data.Priority);
					// Continuation has to build a ChaseCharacterInteraction, since the next line
					// sets the chase delegate on the cast result. The new interaction inherits
					// this interaction's priority.
					ChaseCharacter.ChaseCharacterInteraction nextInteraction = helpDef.Continuation.CreateAndSetupInstance(newInteractionData) as ChaseCharacter.ChaseCharacterInteraction;
					nextInteraction.ShouldKeepChasingDelegate = ShouldKeepChasingTarget;

					TryPushAsContinuation(nextInteraction);
				}

				yield break;
			}
			#endregion
		}
		#endregion
	}
}
