/*
 * Maps named attachment points (slots), authored as local offsets and Euler rotations on this
 * object, to world-space positions and rotations, and finds the slot closest to a point. Slot
 * kinds are not stored anywhere; each SlotType owns an inclusive integer range of SlotName values,
 * and filtering by type is a range check on the enum value. Slots is copied into a lookup map the
 * first time any query needs it. Decoration placement builds on this: a decoration snaps to its
 * nearest decoration slot and its id is recorded there until removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class SlotComponent : MonoBehaviour
	{
		/// <summary>
		/// Set in the inspector and read only once, on the first lookup, so changes made after that
		/// never reach the map.
		/// </summary>
		public Slot[] Slots;

		private Dictionary<SlotName, Slot> mSlotsMap;

        /// <summary>
        /// Which decoration id holds each decoration slot; null whenever nothing is registered,
        /// which IsDecoSlotOccupied reads as every slot free.
        /// </summary>
        private Dictionary<SlotName, long> mSlottedDecorations;

		#region Internal

		private void EnsureSlotsMap()
		{
			if(mSlotsMap != null)
				return;

			mSlotsMap = new Dictionary<SlotName, Slot>();
			if(Slots != null)
			{
				for(int i = 0; i < Slots.Length; ++i)
				{
					Slot slot = Slots[i];
					// With duplicate names the first definition wins and later ones are only
					// reported.
					if(mSlotsMap.ContainsKey(slot.Name))
						Debug.LogError(gameObject + "'s slots contain more than one slot definition for slot name " + slot.Name, gameObject);
					else
						mSlotsMap[slot.Name] = slot;
				}
			}
		}

		#endregion

		#region API

		public Slot GetSlot(SlotName name)
		{
			EnsureSlotsMap();

			Slot slot;
			if(mSlotsMap.TryGetValue(name, out slot))
				return slot;

			return null;
		}

		public Vector3 GetSlotWorldPosition(SlotName slotName)
		{
			Slot slot = GetSlot(slotName);
			if(slot == null)
			{
				Debug.LogWarning("Trying to get position of slot " + slotName + " when there is no tuned slot on " + gameObject, gameObject);
				// A missing slot falls back to the object's own position, so callers still get a
				// usable point.
				return transform.position;
			}

			// Uses the full local-to-world matrix, so the offset is scaled as well as rotated and
			// moved.
			return transform.localToWorldMatrix.MultiplyPoint(slot.Position);
		}

		public Quaternion GetSlotWorldRotation(SlotName name)
		{
			Slot slot = GetSlot(name);
			// A missing slot is silent here and yields identity, not the object's rotation.
			if(slot == null)
				return Quaternion.identity;

			// Slot.Rotation holds Euler angles in degrees, applied after the object's own
			// rotation.
			Quaternion rot = Quaternion.Euler(slot.Rotation);

			return ( transform.rotation * rot );
		}

        /// <summary>
        /// Returns the inclusive SlotName range for a type, e.g. DECORATION gives 10000..19999, so
        /// DECORATION_SLOT_3 (10003) matches. NONE or any unlisted type logs an error and keeps
        /// 1..10,000,000, which matches every named slot except UNKNOWN.
        /// </summary>
        Vector2Int GetMinMaxForSlotType(SlotType slotRestriction)
        {
            int min = 1;
            int max = 10_000_000;

            switch (slotRestriction)
            {
                case SlotType.ROUTING:
                    min = 100;
                    max = 999;
                    break;
                case SlotType.CONTAINMENT:
                    min = 1000;
                    max = 9999;
                    break;
                case SlotType.DECORATION:
                    min = 10000;
                    max = 19999;
                    break;
                case SlotType.CRITTER_PERCH:
                    min = 20000;
                    max = 30000;
                    break;
                // This range also covers SPECIAL_CARRY (99999).
                case SlotType.SCENARIO:
                    min = 99990;
                    max = 99999;
                    break;
                default:
                    Debug.LogError("Unsupported GetAllSlotsOfType: " + slotRestriction.ToString());
                    break;
            }
            return new Vector2Int(min, max);
        }

        public List<SlotName> GetAllSlotsOfType(SlotType slotRestriction)
        {
            Vector2Int minmax = GetMinMaxForSlotType(slotRestriction);
            int min = minmax.x;
            int max = minmax.y;

            EnsureSlotsMap();
            List<SlotName> possibleSlots = new List<SlotName>();

            // Result order follows the map's enumeration, not the Slots array.
            foreach (var key in mSlotsMap.Keys)
            {
                var val = (int)key;
                if (val <= max && val >= min)
                {
                    possibleSlots.Add(key);
                }
            }

            return possibleSlots;
        }

        public SlotName TryRegisterSlottedDecoration(Vector3 decoPos, long id)
        {
            // Occupancy is not checked: the nearest decoration slot is taken even if another id
            // holds it, and the new id replaces the old entry.
            SlotName slot = GetClosestSlot(decoPos, SlotType.DECORATION);

            if (slot != SlotName.UNKNOWN)
            {
                if (mSlottedDecorations == null)
                    mSlottedDecorations = new Dictionary<SlotName, long>();

                mSlottedDecorations[slot] = id;
                return slot;
            }
            // Reached only when this object defines no decoration slots at all.
            return SlotName.UNKNOWN;
        }

        public void RemoveRegisteredSlot(SlotName slot, long id)
        {
            if (mSlottedDecorations != null)
            {
                long registeredId;
                // A missing or mismatched entry is only logged; the slot's entry is still removed
                // below.
                if(!mSlottedDecorations.TryGetValue(slot, out registeredId) || registeredId != id)
                    Debug.LogWarning("Attempting to remove registerd slot when object is not registered as slotted in that pos");

                mSlottedDecorations.Remove(slot);
                // Drops the empty map so that null keeps meaning nothing is registered.
                if (mSlottedDecorations.Count <= 0)
                    mSlottedDecorations = null;
            }
        }

        public bool IsDecoSlotOccupied(SlotName slot)
        {
            if (mSlottedDecorations == null)
                return false;

            if (!mSlottedDecorations.ContainsKey(slot))
                return false;

            return true;
        }

        public SlotName GetClosestSlot(Vector3 enterPoint, SlotType slotRestriction)
		{
			float minDist = float.MaxValue;
			SlotName bestChoice = SlotName.UNKNOWN;
			Vector3 position;

			Vector2Int minmax = GetMinMaxForSlotType(slotRestriction);
            int min = minmax.x;
            int max = minmax.y;

			EnsureSlotsMap();

			// Strict less-than keeps the first slot found when distances tie; UNKNOWN comes back
			// when no slot lies in the type's range.
			foreach(SlotName slotName in mSlotsMap.Keys)
			{
				int val = (int)slotName;
				if (val <= max && val >= min )
				{
					position = GetSlotWorldPosition(slotName);

					float dist = Vector3.Distance(position, enterPoint);

					if (dist < minDist)
					{
						minDist = dist;
						bestChoice = slotName;
					}
				}
			}
			return bestChoice;
		}

        public SlotName GetClosestSlot(Vector3 pos, SlotName[] slots)
        {
            float minDist = float.MaxValue;
            SlotName bestChoice = SlotName.UNKNOWN;

            // Names not defined on this object are measured from the object's own position, with a
            // warning, and can still be chosen; an empty array returns UNKNOWN.
            foreach (var slot in slots)
            {
                float dist = Vector3.Distance(GetSlotWorldPosition(slot), pos);

                if (dist < minDist)
                {
                    minDist = dist;
                    bestChoice = slot;
                }
            }
            return bestChoice;
        }

		#endregion


		#region Structs


		[Serializable]
		public class Slot
		{
			public SlotName Name;
			public Vector3 Position;
			public Vector3 Rotation;
		}

        #endregion

        #region SETUP, MAKE SURE ASSIGNED NUMBERS FIT THE MIN AND MAX!!!!!
        /// <summary>
        /// Each block must lie inside its type's range in GetMinMaxForSlotType; a slot numbered
        /// outside it is never found by type.
        /// </summary>
        public enum SlotName
        {
			UNKNOWN = 0,

			ROUTING_SLOT_0 = 100,
			ROUTING_SLOT_1 = 101,
			ROUTING_SLOT_2 = 102,
			ROUTING_SLOT_3 = 103,
			ROUTING_SLOT_4 = 104,
			ROUTING_SLOT_5 = 105,
			ROUTING_SLOT_6 = 106,
			ROUTING_SLOT_7 = 107,

			CONTAINMENT_SLOT_0 = 1000,
			CONTAINMENT_SLOT_1 = 1001,
			CONTAINMENT_SLOT_2 = 1002,
			CONTAINMENT_SLOT_3 = 1003,
			CONTAINMENT_SLOT_4 = 1004,
			CONTAINMENT_SLOT_5 = 1005,
			CONTAINMENT_SLOT_6 = 1006,
			CONTAINMENT_SLOT_7 = 1007,

			DECORATION_SLOT_0 = 10000,
			DECORATION_SLOT_1 = 10001,
			DECORATION_SLOT_2 = 10002,
			DECORATION_SLOT_3 = 10003,
			DECORATION_SLOT_4 = 10004,
			DECORATION_SLOT_5 = 10005,
			DECORATION_SLOT_6 = 10006,
			DECORATION_SLOT_7 = 10007,

			CRITTER_PERCH_0 = 20000,
			CRITTER_PERCH_1 = 20001,
			CRITTER_PERCH_2 = 20002,
			CRITTER_PERCH_3 = 20003,

            SPECIAL_SCENARIO_0 = 99990,
            SPECIAL_SCENARIO_1 = 99991,
            SPECIAL_SCENARIO_2 = 99992,
            SPECIAL_SCENARIO_3 = 99993,

            SPECIAL_CARRY = 99999,
		}
		public enum SlotType
		{
			NONE = 0,
			ROUTING = 1,
			CONTAINMENT = 2,
			DECORATION = 3,
			CRITTER_PERCH = 4,
            SCENARIO = 5,
		}


		#endregion
	}
}
