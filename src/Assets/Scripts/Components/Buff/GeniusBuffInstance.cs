/*
 * Implements a periodically updated buff that maintains two dependent buffs on its actor. Each
 * update counts nearby friendly characters whose relationship is at or below Friend and whose
 * intellect is at or below the idiot threshold, and adds or removes surrounded-by-idiots from that
 * count. It also adds wasted-potential while the actor has been a villager for enough hours. Both
 * dependent buffs are removed together with this buff.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Components.Professions;
	using Assets.Scripts.Components.Relationships;
	using Assets.Scripts.Components.Stats;
	using Assets.Scripts.Components.Trait;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class GeniusBuffInstance : BuffInstance, IPeriodicallyUpdatedBuff
	{
		public void PeriodicUpdate(PeriodicUpdateData updateData)
		{
            GameObject actor = Actor;
            int idiotCount = 0;
			BuffComponent buffs = actor.GetComponent<BuffComponent>();
			
			foreach(CharacterInstanceComponent charInst in updateData.GetFriendlyCharactersNearby())
			{
				// Relies on the numeric order of the relationship enum: types at or below Friend
				// count, and any type above it does not.
				if(RelationshipComponent.GetRelationshipType(Actor, charInst.gameObject) <= RelationshipTuning.RelationshipType.Friend
					&& charInst.Stats.GetStatValue(StatType.INTELLECT) <= GlobalTraitTuning.sInstance.Genius_IdiotIntellectThreshold)
				{
					idiotCount++;
				}
			}

			// Reaching the threshold exactly is enough. With a threshold of 3, three qualifying
			// neighbours add the buff and two remove it.
			if(idiotCount >= GlobalTraitTuning.sInstance.Genius_IdiotsSurroundedThreshold)
			{
				buffs.AddBuff(GlobalTraitTuning.sInstance.Buff_Genius_SurroundedByIdiots);
			}
			else
			{
				buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Genius_SurroundedByIdiots);
			}

			ProfessionComponent prof = updateData.ActorInst.Profession;
			// Otherwise the buff is removed, which covers both leaving the villager profession and
			// not yet reaching the hour threshold.
			if(prof.CurrentProfessionType == ProfessionType.Villager 
				&& prof.HoursSpentInCurrentProfession >= GlobalTraitTuning.sInstance.Genius_WastedPotentialHoursInVillager)
			{
				buffs.AddBuff(GlobalTraitTuning.sInstance.Buff_Genius_WastedPotential);
			}
			else
			{
				buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Genius_WastedPotential);
			}
		}

		public override void OnRemove()
		{
			GameObject actor = Actor;
			// When the actor is already gone, the dependent-buff cleanup is skipped but the base
			// removal still runs.
			if(actor != null)
			{
				BuffComponent buffs = actor.GetComponent<BuffComponent>();
				buffs.RemoveBuff(Assets.Scripts.Components.Trait.GlobalTraitTuning.sInstance.Buff_Genius_SurroundedByIdiots);
				buffs.RemoveBuff(Assets.Scripts.Components.Trait.GlobalTraitTuning.sInstance.Buff_Genius_WastedPotential);
			}
			base.OnRemove();
		}
	}
}
