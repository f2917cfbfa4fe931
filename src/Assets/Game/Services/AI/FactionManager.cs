/*
 * Keeps a symmetric table of how factions react to each other, a map from object id to faction,
 * and a running member count per faction. ServiceInit must run before any reaction lookup, because
 * it sizes the table from the faction enum, marks each faction friendly to itself and then applies
 * the friendly and hostile pairs set up in the inspector. SetFaction records an object's faction,
 * can update the counts, and raises a faction-changed event. The lookup overloads all turn objects
 * or ids into factions and then read the same table.
 */
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class FactionManager : MonoBehaviour, IService, IPersistable
    {
        /// <summary>
        /// One inspector entry naming two factions; ServiceInit applies it in both directions.
        /// </summary>
        [System.Serializable]
        public class FactionPair
        {
            public FactionType FactionA;
            public FactionType FactionB;
        }

        public enum FactionType
        {
            UNKNOWN = 0,
            PLAYER,
            NEUTRAL,
            FOREST_HOSTILE,
            UNDEAD,
            LIVESTOCK,
            GOBLINS,
            CATADEL
        }

        /// <summary>
        /// The values are also the table's defaults: any pair never configured stays NEUTRAL, since
        /// NEUTRAL is 0.
        /// </summary>
        public enum FactionReaction
        {
            HOSTILE = -1,
            NEUTRAL = 0,
            FRIENDLY = 1
        }

        public FactionType PlayerFactionType = FactionType.PLAYER;

        public FactionPair[] FriendlyFactions;
        public FactionPair[] HostileFactions;

        // The get function depends on symmetry so don't set to anything not neutral on the diag
        // Also don't modify the array except in the ServiceInit function or else factions can change midgame
        private FactionReaction[,] mFactionReaction; 

        private Dictionary<long, FactionType> mObjectFactionMap = new Dictionary<long, FactionType>();
        private Dictionary<FactionType, int> mFactionMemberCount = new Dictionary<FactionType, int>();

        public void ServiceInit()
        {
            int len = System.Enum.GetValues(typeof(FactionType)).Length;
            // The enum values run without gaps from 0, so casting a faction to int gives its row
            // or column; with eight factions this is an 8 by 8 table.
            mFactionReaction = new FactionReaction[len, len];

            for (int i = 0; i < len; ++i)
            {
                mFactionReaction[i, i] = FactionReaction.FRIENDLY;
            }

            for (int i = 0; i < FriendlyFactions.Length; ++i)
            {
                SetFactionReaction(FriendlyFactions[i].FactionA, FriendlyFactions[i].FactionB, FactionReaction.FRIENDLY);
            }

            // Hostile pairs are applied after friendly ones, so a pair listed in both lists ends
            // up hostile.
            for (int i = 0; i < HostileFactions.Length; ++i)
            {
                SetFactionReaction(HostileFactions[i].FactionA, HostileFactions[i].FactionB, FactionReaction.HOSTILE);
            }
        }

        public void ServiceStart()
        {
            // nothing to do
        }

        public void SetFactionReaction(FactionType a, FactionType b, FactionReaction reaction)
        {
            int aidx = (int)a;
            int bidx = (int)b;
            mFactionReaction[aidx, bidx] = reaction;
            // Writing both cells keeps the table symmetric, so the order of the arguments in a
            // lookup does not matter.
            mFactionReaction[bidx, aidx] = reaction;
        }

        public void SetFaction(long ObjectId, FactionType faction, bool updateMemberCount)
        {
            FactionType oldFaction = mObjectFactionMap.ContainsKey(ObjectId) ?
                mObjectFactionMap[ObjectId] : FactionType.UNKNOWN;
            
            // Counts change only when the faction really changes and the caller asks for it, so
            // setting the same faction twice does not count the object twice.
            if (oldFaction != faction && updateMemberCount)
            {
                // decrement old faction count
                if (oldFaction != FactionType.UNKNOWN)
                {
                    // This reads the old faction's entry directly, so that faction needs a count
                    // entry left by an earlier counted call.
                    mFactionMemberCount[oldFaction] = mFactionMemberCount[oldFaction] - 1;
                }

                // increase new faction count
                if (faction != FactionType.UNKNOWN)
                {
                    int count = mFactionMemberCount.ContainsKey(faction) ? mFactionMemberCount[faction] : 0;
                    mFactionMemberCount[faction] = count + 1;
                }
            }

            mObjectFactionMap[ObjectId] = faction;

            // The event is raised on every call, even when the faction stays the same.
            Services.EventsManager.TriggerEvent(
                GlobalEventType.kFactionMemberChanged,
                new ObjectIdEventData(ObjectId));
        }

        // returns FactionType.UNKNOWN if the gameObject wasn't registered in another faction
        // or doesn't have an ObjectInfo attached
        public FactionType GetFaction(GameObject obj)
        {
            long id = Utils.GetObjectIdNoAdd(obj);
            if (id == 0)
            {
                // does not have objectInfo attached
                return FactionType.UNKNOWN;
            }

            return GetFaction(id);
        }

        public FactionType GetFaction(long objId)
        {
            FactionType res = FactionType.UNKNOWN;
            // On a miss TryGetValue writes the default value, which is UNKNOWN (0).
            mObjectFactionMap.TryGetValue(objId, out res);
            return res;
        }

        public FactionReaction GetFactionReaction(GameObject a, GameObject b)
        {
            // Two unregistered objects both map to UNKNOWN, and the table's diagonal makes UNKNOWN
            // friendly to itself, so this returns FRIENDLY for them.
            return GetFactionReaction(GetFaction(a), GetFaction(b));
        }

        public FactionReaction GetFactionReaction(long aId, long bId)
        {
            return GetFactionReaction(GetFaction(aId), GetFaction(bId));
        }

        public FactionReaction GetFactionReaction(GameObject a, FactionType factionB)
        {
            return GetFactionReaction(GetFaction(a), factionB);
        }

        public FactionReaction GetFactionReaction(FactionType factionA, FactionType factionB)
        {
            return mFactionReaction[(int)factionA, (int)factionB];
        }

        public int GetFactionMemberCount(FactionType faction)
        {
            int count = 0;
            mFactionMemberCount.TryGetValue(faction, out count);
            return count;
        }

        public Color GetFactionReactionColor(FactionType a, FactionType b)
        {
            switch(Services.Factions.GetFactionReaction(a, b))
            {
                case FactionReaction.FRIENDLY:
                    return GlobalGameData.Tuning.FriendlyFactionColor;
                case FactionReaction.NEUTRAL:
                    return GlobalGameData.Tuning.NeutralFactionColor;
                case FactionReaction.HOSTILE:
                    return GlobalGameData.Tuning.HostileFactionColor;
            }

            // Reached only if the reaction is not one of the three named values.
            return Color.white;
        }

        // returns true when at least one faction in the list isn't friendly to the faction type
        public bool CanFightFactionsInList(FactionType factionType, IEnumerable<FactionType> existingTypes)
        {
            // An empty list returns false. For example, PLAYER against [PLAYER, NEUTRAL] returns
            // true, because PLAYER to NEUTRAL stays at the default NEUTRAL unless a pair changes
            // it.
            foreach(FactionType type in existingTypes)
            {
                FactionReaction friendliness = GetFactionReaction(factionType, type);
                if (friendliness != FactionReaction.FRIENDLY)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
