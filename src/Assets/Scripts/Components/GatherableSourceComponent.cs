/*
 * Extends LootComponent with gathering settings: the profession activity, whether loot rolls per
 * animation loop, and the drop radius.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Assets.Scripts.Service;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.HelperClasses;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class GatherableSourceComponent : LootComponent
	{
		public Professions.ProfessionActivity ProfessionActivity;

		public bool RollLootPerAnimationLoop;

		public float LootDropRadius = 3;

	
	}
}
