/*
 * Tracks which named landing slots on an object are reserved, and by which object. It also keeps a
 * static registry of every enabled instance keyed by instance ID, so callers can find the nearest
 * instance with a free slot or scare every occupier within a radius. TryReserveUnoccupiedSlot
 * creates the reservation map on first use. The counters and ReleaseSlot treat a missing map as
 * empty, and ForceReserveSlot does nothing without one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using UnityEngine;
namespace Assets.Scripts.Components.Grouping
{
	[DisallowMultipleComponent]
	public class LandingSlotComponent : MonoBehaviour
	{
		/// <summary>
		/// Filled in OnEnable and emptied in OnDisable, so disabled instances are never found or
		/// scared.
		/// </summary>
		private static Dictionary<int, LandingSlotComponent> sLandingSpots = new Dictionary<int, LandingSlotComponent>();

		[Serializable]
		public class LandingTuning
		{
			[DefaultValueAttribute(true)] public bool PlaySoarAnimationOnApproach = true;
			[DefaultValueAttribute(0.25f)] public float LandingSpeedModifier = 0.25f;
			[DefaultValueAttribute(5.0f)] public float LandingTurnSpeedModifier = 5.0f;
			[DefaultValueAttribute(0.25f)] public float SnapLandDistance = 0.25f;
		}

		public SlotComponent.SlotName[] LandingSlots;
		public LandingTuning Tuning;


		private Dictionary<SlotComponent.SlotName, GameObject> mSlotOccupiers;

		public static void ScareAll(Vector3 position, float radius, GameObject scarer = null)
		{
			InteractionAssetDefinition scaredInteraction = GlobalGameData.Tuning.CrowBeScaredInteraction;

			foreach (LandingSlotComponent landingSlot in sLandingSpots.Values)
			{
				if (Vector3.Distance(position, landingSlot.transform.position) <= radius)
				{
					foreach (GameObject gameObject in landingSlot.GetOccupiers())
					{
						// Each occupier gets the crow-scared interaction at MOTIVE_DISTRESS
						// priority. When no scarer is given, the occupier is passed as its own
						// source.
						var data = new InteractionData(gameObject, scarer != null ? scarer : gameObject, Interaction.InteractionPriority.MOTIVE_DISTRESS);
						scaredInteraction.Queue(data);
					}
				}
			}
		}

		public static LandingSlotComponent GetNearestUnoccupiedSlot(Vector3 pos)
		{
			float nearest = float.MaxValue;
			LandingSlotComponent nearestSlot = null;

			foreach (LandingSlotComponent landingSlot in sLandingSpots.Values)
			{
				float distance = Vector3.Distance(pos, landingSlot.transform.position);
				// Full instances are skipped even when closer, and the result is null when none
				// has room.
				if (distance < nearest && landingSlot.HasUnoccupiedSlot())
				{
					nearest = distance;
					nearestSlot = landingSlot;
				}
			}

			return nearestSlot;
		}

		private void OnEnable()
		{
			sLandingSpots.Add(GetInstanceID(), this);
		}

		private void OnDisable()
		{
			sLandingSpots.Remove(GetInstanceID());
		}

		public int GetNumOccupiers()
		{
			if (mSlotOccupiers == null)
			{
				return 0;
			}

			return mSlotOccupiers.Count;
		}

		public bool HasUnoccupiedSlot()
		{
			// Free while reservations are fewer than LandingSlots.Length; e.g. 3 slots with 2
			// reserved still counts as free.
			return GetNumOccupiers() < LandingSlots.Length;
		}

		public bool TryReserveUnoccupiedSlot(GameObject reserver, out SlotComponent.SlotName slot)
		{
			if (mSlotOccupiers == null)
			{
				mSlotOccupiers = new Dictionary<SlotComponent.SlotName, GameObject>();
			}

			slot = SlotComponent.SlotName.UNKNOWN;
			// Slots are tried in array order and the first unreserved one is taken; on failure,
			// slot stays UNKNOWN.
			foreach (var slotIt in LandingSlots)
			{
				if (!mSlotOccupiers.ContainsKey(slotIt))
				{
					slot = slotIt;
					mSlotOccupiers[slotIt] = reserver;
					return true;
				}
			}

			return false;
		}

		public void ForceReserveSlot(GameObject reserver, SlotComponent.SlotName slot)
		{
			if (mSlotOccupiers != null)
			{
				// Overwrites any existing reservation of that slot.
				mSlotOccupiers[slot] = reserver;
			}
		}

		public void ReleaseSlot(SlotComponent.SlotName slot)
		{
			if (mSlotOccupiers != null)
			{
				mSlotOccupiers.Remove(slot);
			}
		}

		public IEnumerable<GameObject> GetOccupiers()
		{
			if (mSlotOccupiers != null)
			{
				// A new list is returned, so changing reservations while iterating it does not
				// disturb the enumeration.
				return new List<GameObject>(mSlotOccupiers.Values);
			}

			return new List<GameObject>();
		}
	}
}
