/*
 * Implements a buff that grants one extra life on add, but only while current lives are at or
 * below the base value. With a base of 1, lives go from 1 to 2; drinking again at 2 adds nothing.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Components.Stats;
	using Assets.Scripts.Service.Persistence;

	[PersistedClass]
	public class DrankMilkBuffInstance : BuffInstance
	{
		public override void OnAdd()
		{
			CharacterInstanceComponent charComp = Actor.GetComponent<CharacterInstanceComponent>();
			if(charComp != null && charComp.Stats != null)
			{
				StatData lifeStats = charComp.Stats.GetStatData(Assets.Scripts.Components.Stats.StatType.LIVES);
				if(lifeStats.Value <= lifeStats.BaseValue)
				{
					lifeStats.AddStaticChange(1);
				}
			}
			base.OnAdd();
		}
	}
}
