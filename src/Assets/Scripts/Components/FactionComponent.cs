using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.MiniMap;
using FoW;
using UnityEngine;

namespace Assets.Scripts.Components
{
    /// <summary>
    /// The FactionComponent associates the GameObject to the specified faction.
    /// </summary>
	[DisallowMultipleComponent]
	public class FactionComponent : MiniMapObject, IPersistable
	{
		public bool IsHumanoidMember;
		[SerializeField]
		[PersistedField]
		private FactionManager.FactionType m_Faction = FactionManager.FactionType.PLAYER;
		public FactionManager.FactionType Faction
		{
			get { return m_Faction; }
		}
		void Start()
		{
			SetFaction(m_Faction);
		}
		public void SetFaction(FactionManager.FactionType newFaction)
		{
			m_Faction = newFaction;
			long instanceId = Utils.GetObjectId(this.gameObject);
			if(Services.Factions != null)
			{
				Services.Factions.SetFaction(instanceId, m_Faction, IsHumanoidMember);
				DefaultColor = Services.Factions.GetFactionReactionColor(Services.Factions.PlayerFactionType, this.Faction);
			}
		
			FogOfWarUnit fogOfWarUnit = GetComponent<FogOfWarUnit>();
			if(fogOfWarUnit != null)
			{
				fogOfWarUnit.team = (int)m_Faction - 1;
			}
		}
		private void OnDestroy()
		{
			//Note: This component can be destroyed because it's on an object that is freed to the pool. We don't want to lose track
			//of that faction membership, so we don't do this if we're shutting down. If the object is destroyed in-world by anything other than
			//global shutdown, clearly it's not relevant anymore.
			if(!(Services.IsShuttingDown))
			{
				Services.Factions.SetFaction(Utils.GetObjectId(gameObject), FactionManager.FactionType.UNKNOWN, IsHumanoidMember);
			}
		}
	}
}
