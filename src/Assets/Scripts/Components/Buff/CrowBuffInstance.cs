/*
 * Implements a periodically updated buff that makes its actor react to nearby scary objects. On
 * each update, unless the actor's posture prevents aggro, it searches around the actor and queues
 * the definition's pushed interaction against the first match it finds.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Interactions;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;
	[PersistedClass]
	public class CrowBuffInstance : BuffInstance, IPeriodicallyUpdatedBuff
	{
		public void PeriodicUpdate(PeriodicUpdateData updateData)
		{
			GameObject actor = updateData.ActorInst.gameObject;
			PostureComponent actorPosture = actor.GetComponent<PostureComponent>();
			if(actorPosture.CurrentPosture is Assets.Scripts.Components.Combat.IPreventAggroPosture)
			{
				return;
			}
			GameObject fightable = GetScaryGameObjectNearby(actor, actor);

			if(fightable != null)
			{
				BeScaredOf(fightable);
			}
		}

		/// <summary>
		/// Returns the first collider in the overlap results, on the character or game-object
		/// layers, that is either another character whose faction reaction toward the actor is not
		/// friendly, or anything whose buffs grant crow immunity. The sphere is centred on target,
		/// while the radius and faction checks use actor. Results follow OverlapSphere order, not
		/// distance, and the method returns null when nothing matches.
		/// </summary>
		public static GameObject GetScaryGameObjectNearby(GameObject actor, GameObject target)
		{
			CharacterInstanceComponent charInst = actor.GetComponent<CharacterInstanceComponent>();
			Collider[] objects = Physics.OverlapSphere(target.transform.position, (float)charInst.PeriodicUpdateNearbyCharactersRadius, Utils.LayersMasks.Character| Utils.LayersMasks.GameObject);
			foreach(Collider obj in objects)
			{
				CharacterInstanceComponent other = obj.GetComponent<CharacterInstanceComponent>();
				if(other != null && other != charInst
					&& Services.Factions.GetFactionReaction(other.gameObject, actor) != FactionManager.FactionReaction.FRIENDLY)
				{
					return obj.gameObject;
				}

				BuffComponent otherBuffComp = obj.GetComponent<BuffComponent>();
				if(otherBuffComp != null && otherBuffComp.HasImmunity(BuffGrantedImmunities.CROWS))
				{
					return obj.gameObject;
				}
			}
			return null;
		}

		public void BeScaredOf(GameObject target)
		{
			BuffAssetDefinition def = Definition;
			def.InteractionPushed.Queue(new InteractionData(Actor, target, def.InteractionPushPriority), true);
		}
	}
}
