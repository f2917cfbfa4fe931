/*
 * A persisted buff with no behaviour beyond the base buff instance.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class FulfilledBuffInstance : BuffInstance
	{    
    }
}
