/*
 * Tracks every active combat situation by id, records which object belongs to which situation, and
 * decides where two objects that start fighting should go. GetOrStartCombatSituation is the main
 * entry point: it reads each member's situation through GetCombatSituation, then joins one side to
 * the other's situation, merges two situations, adds both to a nearby situation, or creates a new
 * one from the catalog. Within this class the two dictionaries are written only by AddSituation,
 * RemoveSituation and UpdateMemberToSituationId, while adding, removing and merging members is
 * left to CombatSituation. Only the next-id counter is persisted.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.Analytics;


namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class CombatManager :MonoBehaviour, IService, IPersistable
    {

        // Prefab for combat situations
        public CatalogInfo CombatSituationCatalog;

        //Default distance to merge combat situations.
        public float DistanceToCombatSituationToAdd = 10.0f;

        public BuffAssetDefinition RecentlyInCombatBuff;


        // All active combat situations.
        private Dictionary<int, CombatSituation> mAllSituations = new Dictionary<int, CombatSituation>();

        // mapping from gameobject id to the combat situtation they are in
        // Be sure to update this if a member leaves a combat situation.
        // Does not contain entries for members who are not in combat.
        private Dictionary<long, int> mMemberToSituationMapping = new Dictionary<long, int>();

        // Next ID to use for a situation.
        [PersistedField]
        private int mNextSituationId;

	    public GameObject DamageHeadlinePrefab;

        /// <summary>
        /// Id 0 means "not in combat"; TryGetValue also writes 0 into its out value on a miss,
        /// which lines up with this sentinel.
        /// </summary>
        public const int kInvalidSituationId = 0;

        public void ServiceInit()
        {

        }

        public void ServiceStart()
        {

        }

        /// <summary>
        /// Returns the dictionary's live key collection, so changing combat membership while a
        /// caller enumerates it makes the enumeration throw.
        /// </summary>
        public IEnumerable<long> GetMembersInCombat()
        {
            return mMemberToSituationMapping.Keys;
        }

        public bool IsInCombat(GameObject member)
        {
            // Just getting whether the situation id isnt 0, so no need to check if situation exist
            return (GetCombatSituation(member) != kInvalidSituationId);
        }

        /// <summary>
        /// Checks both maps: a member mapped to an id that is no longer in mAllSituations is
        /// treated as not in combat, and the mismatch is logged as an error.
        /// </summary>
        public int GetCombatSituation(GameObject member)
        {
            long objectId = Utils.GetObjectId(member);
            int situationId = kInvalidSituationId;
            if (mMemberToSituationMapping.TryGetValue(objectId, out situationId))
            {
                if (mAllSituations.ContainsKey(situationId))
                {
                    return situationId;
                }
                else
                {
                    Debug.LogError("mMemberToSituationMapping out of sysnc with mAllSituations!");
                }
            }

            return kInvalidSituationId;
        }

        /// <summary>
        /// Only the situation entry is dropped; any member ids still mapped to it make
        /// GetCombatSituation report kInvalidSituationId from then on.
        /// </summary>
        public void RemoveSituation(int situationId)
        {
            mAllSituations.Remove(situationId);
        }

        /// <summary>
        /// Uses the indexer, so an existing situation under the same id is replaced rather than
        /// rejected.
        /// </summary>
        public void AddSituation(int situationId, CombatSituation situation)
        {
            mAllSituations[situationId] = situation;
        }

        /// <summary>
        /// An unknown id yields null rather than an empty sequence, so callers must check for null.
        /// </summary>
        public IEnumerable<GameObjectRef> GetCombatSituationMembers(int combatId)
        {
            if (!mAllSituations.ContainsKey(combatId))
            {
                return null;
            }

            return mAllSituations[combatId].GetMembersCopy();
        }

        /// <summary>
        /// Does nothing for a member with no mapping; the mapping itself is left for the
        /// situation's RemoveMember to update.
        /// </summary>
        public void RemoveFromCombat(GameObject member)
        {
            long objectId = Utils.GetObjectId(member);
            int situationId = kInvalidSituationId;
            if (mMemberToSituationMapping.TryGetValue(objectId, out situationId))
            {
                if (mAllSituations.ContainsKey(situationId))
                {
                    mAllSituations[situationId].RemoveMember(objectId, true);
                }
                else
                {
                    Debug.Log("Character " + objectId + " has a situation id but that situation doesn't exist in mAllSituations");
                }

            }
        }

        /// <summary>
        /// Linear scan over all situations. With none registered it returns null and leaves
        /// bestDistance at float.MaxValue. On equal distances the first one found is kept.
        /// </summary>
        public CombatSituation GetClosestCombatSituation(Vector3 pos, out float bestDistance)
        {
            bestDistance = float.MaxValue;
            CombatSituation retVal = null;
            foreach (var situation in mAllSituations.Values)
            {
                float combatdist = Vector3.Distance(pos, situation.transform.position);
	            if (combatdist < bestDistance)
                {
                    retVal = situation;
                    bestDistance = combatdist;
                }
            }
            return retVal;
        }

        public CombatSituation GetCombatSituationFromId(int id)
        {
            CombatSituation result = null;
            if (!mAllSituations.TryGetValue(id, out result))
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Passing kInvalidSituationId deletes the entry, which keeps the mapping free of members
        /// who are out of combat.
        /// </summary>
        public void UpdateMemberToSituationId(long objectId, int situationId)
        {

            if (situationId == kInvalidSituationId)
            {
                mMemberToSituationMapping.Remove(objectId);
            }
            else
            {
                mMemberToSituationMapping[objectId] = situationId;
            }
        }

        /// <summary>
        /// The result depends on the two current ids. With (3, 0), member2 joins 3. With (0, 7),
        /// member1 joins 7. With (3, 7), situation 7 is merged into 3 and 3 is returned. With (3,
        /// 3), 3 is returned unchanged. With (0, 0), both go to a nearby situation or to a new one.
        /// </summary>
        public int GetOrStartCombatSituation(GameObject member1, GameObject member2)
        {
            int member1SituationId = GetCombatSituation(member1);
            int member2SituationId = GetCombatSituation(member2);
            int resultingId = kInvalidSituationId;


            if (member1SituationId != kInvalidSituationId && member2SituationId == kInvalidSituationId)
            {
                mAllSituations[member1SituationId].AddMember(member2, true);
                resultingId = member1SituationId;
            }
            else if (member1SituationId == kInvalidSituationId && member2SituationId != kInvalidSituationId)
            {
                mAllSituations[member2SituationId].AddMember(member1, true);
                resultingId = member2SituationId;
            }
            else if (member1SituationId != kInvalidSituationId && member2SituationId != kInvalidSituationId)
            {
                if (member1SituationId == member2SituationId)
                {
                    resultingId = member1SituationId;
                }
                else
                {
                    mAllSituations[member1SituationId].Merge(mAllSituations[member2SituationId]);
                    resultingId = member1SituationId;
                }
            }
            else
            {
                float bestDistance;
                //Get the closest combat situation to each member
                CombatSituation memberClosestSituation1 = GetClosestCombatSituation(member1.transform.position, out bestDistance);
                if ((memberClosestSituation1 == null || bestDistance > DistanceToCombatSituationToAdd))
                {
                    // Member2's position is tried only when member1 has no situation within range.
                    // For example, with the default 10, member1's nearest situation at 15 and
                    // member2's at 8, both join the situation 8 away.
                    memberClosestSituation1 = GetClosestCombatSituation(member2.transform.position, out bestDistance);
                }
                //Closest combat situation to either member is within range, so we add this member to that situation
                if (memberClosestSituation1 != null && bestDistance <= DistanceToCombatSituationToAdd)
                {
                    resultingId = memberClosestSituation1.Id;
                    memberClosestSituation1.AddMember(member1, true);
                    memberClosestSituation1.AddMember(member2, true);
                }
                else //no situation are close enough, we put them in a new situation
                {
                    resultingId = CreateNewSituationAndAddMembers(member1, member2);
                }
            }


            return resultingId;
        }

        /// <summary>
        /// The catalog object must carry a CombatSituation component. The id is assigned through
        /// OnCreate before members are added, so AddMember already sees the new id.
        /// </summary>
        private int CreateNewSituationAndAddMembers(GameObject member1, GameObject member2)
        {
            CombatSituation situation = CombatSituationCatalog.CreateNewObject(true).GetComponent<CombatSituation>();
            mNextSituationId++;
            situation.OnCreate(mNextSituationId);
            situation.AddMember(member1, true);
            situation.AddMember(member2, true);
            return situation.Id;
        }

    }
}
