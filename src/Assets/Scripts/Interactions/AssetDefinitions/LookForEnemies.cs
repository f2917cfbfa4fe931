/*
 * Decides whether an actor already in combat should leave it. After a reaction animation, Run
 * scans a sphere around the actor for characters. A hostile one, or a neutral one sharing the
 * actor's combat situation, keeps the actor fighting. Otherwise the combat posture is dropped and
 * the actor is removed from combat.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.FactionManager;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Postures;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class LookForEnemies: InteractionAssetDefinition
	{

		public OneShotAnimState ReactionAnimState = OneShotAnimState.Fiddle;
		public float RemoveFromCombatEnemyCheckDistance = 45;
		public bool RangedWeaponOverridesDistance = false;

		protected override Interaction CreateInteractionInstance()
		{
			return new LookForEnemiesInteraction();
		}

		#region InteractionAssetDefinition implementation
		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			return Services.Combat.IsInCombat(actor);
		}
		#endregion

		#region internal classes
		private class LookForEnemiesInteraction: Interaction
		{
			#region Interaction implementation
			public override IEnumerator Run()
			{
				LookForEnemies def = Definition as LookForEnemies;
				yield return PlayAnimation(def.ReactionAnimState);
				if (HasAnyExitReason)
					yield break;

				// Check if we're in combat first
				int combatSituation = Services.Combat.GetCombatSituation(Actor);
				// A situation value of 0 leaves the actor's combat state untouched.
				if (combatSituation == 0)
					yield break;

				float maxDistance = def.RemoveFromCombatEnemyCheckDistance;
				// When enabled, a weapon with a ranged attack distance replaces the default radius
				// outright, even if its MaxRange is smaller; for example, a MaxRange of 60 scans
				// 60 units instead of 45.
				if(def.RangedWeaponOverridesDistance)
				{
					WeaponComponent weapon = Actor.GetWeapon();
					if(weapon != null && weapon.Tuning.HasRangedAttackDistance())
					{
						maxDistance = weapon.Tuning.MaxRange;
					}
				}

				// Check distance for enemies
				Collider[] rawColliders = Physics.OverlapSphere(Actor.transform.position, maxDistance, Utils.LayersMasks.Character);
				bool foundNearbyEnemies = false;

				foreach (Collider col in rawColliders)
				{
					CharacterInstanceComponent colliderCharacter = col.GetComponent<CharacterInstanceComponent>();
					if (colliderCharacter != null && colliderCharacter != Actor)
					{
						FactionReaction reaction = Services.Factions.GetFactionReaction(col.gameObject, Actor);
						if (reaction == FactionReaction.HOSTILE)
						{
							foundNearbyEnemies = true;
							break;
						}
						else if (reaction == FactionReaction.NEUTRAL)
						{
							// check if this character is in the same combat situation as us
							if (Services.Combat.GetCombatSituation(col.gameObject) == combatSituation)
							{
								foundNearbyEnemies = true;
							}
						}
					}
				}

				if (!foundNearbyEnemies)
				{
					// We didn't find any enemies nearby, remove from combat
					PostureComponent posture = Actor.GetComponent<PostureComponent>();
					// The posture is popped only when combat is the current posture, so any other
					// current posture stays intact. The actor is removed from combat in either
					// case.
					if (posture.CurrentPostureType == PostureType.IN_COMBAT)
					{
						posture.PopPosture();
					}
					Services.Combat.RemoveFromCombat(Actor);
				}
			}
			#endregion
		}
		#endregion
	}
}
