/*
 * Implements a buff that records the ids of a fight's instigator and receiver. Both ids must be
 * set before the buff is added; if either is still 0, an error is logged and the add goes ahead
 * anyway.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class RecentlyFoughtBuffInstance : BuffInstance
	{
		public long InstigatorId;
		public long ReceiverId;

		public override void OnAdd()
		{
			if(InstigatorId == 0 || ReceiverId == 0)
			{
				Debug.LogError("Improper initialization of RecentlyFoughtBuffInstance. Need to specify fight instigator and receiver.");
			}
			base.OnAdd();
		}
	}
}
