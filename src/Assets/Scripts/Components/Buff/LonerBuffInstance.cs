/*
 * Implements a periodically updated buff that chooses between two mood buffs by counting nearby
 * friendly characters that are neither animals nor best friends. A count of zero adds
 * all-by-myself, a count above the crowded threshold adds crowded, and any count in between
 * removes both. Both buffs are also removed together with this buff.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Components.CharacterDescription;
	using Assets.Scripts.Components.Relationships;
	using Assets.Scripts.Components.Trait;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class LonerBuffInstance : BuffInstance, IPeriodicallyUpdatedBuff
	{
		public void PeriodicUpdate(PeriodicUpdateData updateData)
		{
            GameObject actor = Actor;
            int acquaintanceCount = 0;
			foreach(CharacterInstanceComponent charInst in updateData.GetFriendlyCharactersNearby())
			{
				// Animals and best friends never count, so a group made up only of best friends
				// still counts as being alone.
				if(!charInst.HasFlag(SimpleCharacterDescription.CharacterFlags.ANIMAL)
					&& RelationshipComponent.GetRelationshipType(actor, charInst.gameObject) != RelationshipTuning.RelationshipType.Best_Friend)
				{
					acquaintanceCount++;
				}
			}
			BuffComponent buffs = actor.GetComponent<BuffComponent>();
			// Strictly greater than the threshold: with a threshold of 2, three acquaintances
			// count as crowded, while two fall into the band where neither buff is present.
			if(acquaintanceCount > GlobalTraitTuning.sInstance.Loner_CrowdedTheshold)
			{
				buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Loner_AllByMyself);
				buffs.AddBuff(GlobalTraitTuning.sInstance.Buff_Loner_Crowded);
			}
			else if(acquaintanceCount <= 0)
			{
				buffs.AddBuff(GlobalTraitTuning.sInstance.Buff_Loner_AllByMyself);
				buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Loner_Crowded);
			}
			else
			{
				buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Loner_AllByMyself);
				buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Loner_Crowded);
			}
		}

		public override void OnRemove()
		{
			GameObject actor = Actor;
			if(actor != null)
			{
				BuffComponent buffs = actor.GetComponent<BuffComponent>();
				buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Loner_AllByMyself);
				buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Loner_Crowded);
			}
			base.OnRemove();
		}
	}
}
