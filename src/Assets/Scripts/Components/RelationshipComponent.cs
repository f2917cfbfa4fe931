/*
 * Holds one character's relationships with other characters, keyed by the other character's Guid
 * and persisted as a field. The instance-listener callbacks track whether the character is
 * instanced in a level by setting or clearing mInstancedId and the cached BuffComponent, and they
 * tell every Relationship when that changes. PeriodicUpdate relies on that state to add or remove
 * the near-friend and near-enemy buffs. The static helpers start from a GameObject, reach its
 * CharacterInstanceComponent.Relationships, and forward to the instance methods.
 */
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.Relationships;
using static Assets.Scripts.Components.Relationships.RelationshipTuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components
{
    /// <summary>
    /// This Character Level component allows the player to manage relationships with
    /// other characters.
    /// </summary>
    public class RelationshipComponent : MonoBehaviour, IPersistable, CharacterInstanceComponent.ICharacterInstanceListener
    {
        /// <summary>
        /// Buff to feel when we're near friends.
        /// </summary>
        public BuffAssetDefinition NearFriendsBuff;
        /// <summary>
        /// Buff to feel when we're near enemies.
        /// </summary>
        public BuffAssetDefinition NearEnemiesBuff;
        /// <summary>
        /// Maximum distance to check for other characters to apply near friend and enemy buffs.
        /// </summary>
        public float NearbyBuffCheckDistance = 20f;

        /// <summary>
        /// Decay a relationship after this many hours that the relationship
        /// is neglected.
        /// </summary>
        public float AutoDecayHours = 24f;

        /// <summary>
        /// Keyed by the other character's Guid. Each Relationship is built with this character's
        /// Guid as its first party.
        /// </summary>
        [PersistedField]
        private Dictionary<Guid, Relationship> mRelationships =
            new Dictionary<Guid, Relationship>();

        /// <summary>
        /// This holds instance Id (hashcode) of the Unity GameObject
        /// when it's instanced in a level.  For persisted players.
        /// </summary>
        private int mInstancedId = 0;
        /// <summary>
        /// Set in OnInstanceStart and cleared in OnInstanceStop. PeriodicUpdate reads it only while
        /// mInstancedId is nonzero.
        /// </summary>
        private BuffComponent mBuffComp;

        public int RelationshipCount
        {
            get
            {
                return mRelationships.Count;
            }
        }

        /// <summary>
        /// A missing relationship yields 0, so a stranger reads the same as a relationship whose
        /// value is 0.
        /// </summary>
        public int GetRelationshipValue(Guid otherGuid)
        {
            var rel = GetRelationship(otherGuid);
            if (rel == null)
            {
                return 0;
            }

            return rel.RelValue;
        }

        /// <summary>
        /// Without addIfNotExists, a missing entry gives null. With it, an entry is created unless
        /// the other Guid is this character or the other character is unknown or lacks a
        /// Relationships component; those cases log an error and return null.
        /// </summary>
        public Relationship GetRelationship(Guid other, bool addIfNotExists = false)
        {
            Relationship relationship;
            if (mRelationships.TryGetValue(other, out relationship))
            {
                return relationship;
            }
            else if (addIfNotExists)
            {
                var me = Utils.GetCharacterGuid(gameObject);
                if (me == other)
                {
                    Debug.LogError("Attempting to add a relationship with oneself. Not supported");
                    return null;
                }
                var otherObj = Services.CharacterManager.GetCharacter(other);
                if (otherObj == null || otherObj.GetComponent<CharacterInstanceComponent>().Relationships == null)
                {
                    Debug.LogError("Attempting to add a relationship between " + gameObject + " and " + otherObj + " when the latter does not have a relationships component");
                    return null;
                }

                relationship = new Relationship(me, other);
                // The new entry is stored before the changed event fires, so it is already in the
                // dictionary when the event runs.
                mRelationships[other] = relationship;
                relationship.TriggerRelationshipChangedEvent();

                return relationship;
            }
            return null;
        }

        public void UpdateRelationship(GameObject b, RelationshipTuning.RelChangeType change, string fromSocial)
        {
            // Returning before the Guid lookup means a no-op change never creates a relationship.
            if (change == RelationshipTuning.RelChangeType.NoChange)
            {
                return;
            }
            var bId = Utils.GetCharacterGuid(b);
            UpdateRelationship(bId, change, fromSocial);
        }

        public void UpdateRelationship(Guid bId, RelationshipTuning.RelChangeType change, string fromSocial)
        {
            // Passing true lets the first change with a new character create the relationship. If
            // creation is refused, the change is dropped. A null fromSocial skips
            // OnSocialPerformed.
            var rel = GetRelationship(bId, true);
            if (rel == null)
            {
                return;
            }
            rel.Change(change);
            if (fromSocial != null)
            {
                rel.OnSocialPerformed(fromSocial);
            }
        }

        /// <summary>
        /// Only notifies the relationships. Unlike OnInstanceStart, it neither records the instance
        /// id and buff component nor prunes entries.
        /// </summary>
        public void OnFirstTimeInstancedInLevel(GameObject instanceObj)
        {
            foreach (var rel in mRelationships.Values)
            {
                rel.OnLevelInstantiationChanged(true);
            }
        }

        public void OnInstanceStart(GameObject instanceObj)
        {
            mInstancedId = instanceObj.GetInstanceID();
            mBuffComp = instanceObj.GetComponent<BuffComponent>();

            // Invalid Guids are gathered here and removed after the loop, because removing from
            // the dictionary while enumerating its Values throws InvalidOperationException.
            var badRels = new List<Guid>();
            // We need to check if there are any relationships that are no longer valid.
            foreach (var rel in mRelationships.Values)
            {
                var descriptionComponent = Services.CharacterManager.GetCharacterDescription(rel.CharacterB);
                // An entry is pruned only when the other character's description is found and has
                // no RelationshipComponent. A null description keeps the entry. Pruned entries are
                // not notified of instantiation.
                if (descriptionComponent != null && descriptionComponent.GetComponent<RelationshipComponent>() == null)
                {
                    Debug.Log(gameObject + " Removing relationship with " + descriptionComponent + " because they have no rel comp");
                    badRels.Add(rel.CharacterB);
                    continue;
                }
                rel.OnLevelInstantiationChanged(true);
            }
            foreach (var badRel in badRels)
            {
                mRelationships.Remove(badRel);
            }
        }

        public void OnInstanceStop()
        {
            // Resetting the id to 0 turns off the buff handling in PeriodicUpdate.
            mInstancedId = 0;
            mBuffComp = null;
            foreach (var rel in mRelationships.Values)
            {
                rel.OnLevelInstantiationChanged(false);
            }
        }

        /// <summary>
        /// Passes the restore step on to every stored relationship.
        /// </summary>
        private void OnRestore()
        {
            foreach (var rel in mRelationships.Values)
            {
                rel.OnRestore();
            }
        }

        /// <summary>
        /// Returns the dictionary's live Values view, not a copy. Callers must not add or remove
        /// relationships while enumerating it.
        /// </summary>
        public IEnumerable<Relationship> GetRelationships()
        {
            return mRelationships.Values;
        }

        public int NumRelationships()
        {
            return mRelationships.Count;
        }

        public void PeriodicUpdate(Character.PeriodicUpdateData updateData)
        {
            // Nothing happens unless OnInstanceStart has recorded an instance id.
            if (mInstancedId != 0)
            {
                var foundFriend = false;
                var foundEnemy = false;
                foreach (var character in updateData.GetFriendlyCharactersNearby())
                {
                    // The scan stops early once both a friend and an enemy have been seen.
                    // Characters with no relationship count as neither.
                    if (foundFriend && foundEnemy)
                    {
                        break;
                    }
                    var rel = GetRelationship(character.Description.GuidId);
                    if (rel != null)
                    {
                        var relType = rel.RelType;
                        // These checks depend on the enum's ordering. Adversary or lower counts as
                        // an enemy, Friend or higher as a friend, and any type in between as
                        // neither.
                        if (relType <= RelationshipType.Adversary)
                        {
                            foundEnemy = true;
                        }
                        else if (relType >= RelationshipType.Friend)
                        {
                            foundFriend = true;
                        }
                    }
                }

                // Each update either adds or removes each buff, so the buffs follow who is
                // currently nearby rather than accumulating.
                if (foundFriend)
                {
                    mBuffComp.AddBuff(NearFriendsBuff);
                }
                else
                {
                    mBuffComp.RemoveBuff(NearFriendsBuff);
                }

                if (foundEnemy)
                {
                    mBuffComp.AddBuff(NearEnemiesBuff);
                }
                else
                {
                    mBuffComp.RemoveBuff(NearEnemiesBuff);
                }
            }
        }

        /// <summary>
        /// Unknown characters map through a value of 0, because GetRelationshipValue returns 0 for
        /// them.
        /// </summary>
        public RelationshipTypeData GetRelationshipTuning(Guid otherGuid)
        {
            var value = GetRelationshipValue(otherGuid);
            return GlobalGameData.Tuning.RelationshipData.GetRelationshipTypeData(value);
        }

        /// <summary>
        /// Returns null when a has no CharacterInstanceComponent or that component has no
        /// Relationships.
        /// </summary>
        public static RelationshipTypeData GetRelationshipTuning(GameObject a, GameObject b)
        {
            var gameObjComp = a.GetComponent<CharacterInstanceComponent>();
            if (gameObjComp != null)
            {
                var rels = gameObjComp.Relationships;
                if (rels != null)
                {
                    return rels.GetRelationshipTuning(Utils.GetCharacterGuid(b));
                }
            }
            return null;
        }

        public static bool HasMet(GameObject a, GameObject b, out RelationshipType relType)
        {
            // Defaults to Acquaintance. The result is true only when a relationship with b exists
            // and carries HAS_MET, and only then is relType taken from it.
            relType = RelationshipType.Acquaintance;
            var gameObjComp = a.GetComponent<CharacterInstanceComponent>();
            if (gameObjComp != null)
            {
                var rels = gameObjComp.Relationships;
                if (rels != null)
                {
                    var rel = rels.GetRelationship(Utils.GetCharacterGuid(b));
                    if (rel != null && rel.HasFlag(RelationshipFlags.HAS_MET))
                    {
                        relType = rel.RelType;
                        return true;
                    }
                }
            }
            return false;
        }

  
        /// <summary>
        /// Falls back to Acquaintance whenever no tuning can be resolved for the pair.
        /// </summary>
        public static RelationshipType GetRelationshipType(GameObject a, GameObject b)
        {
            var tuning = RelationshipComponent.GetRelationshipTuning(a, b);
            if (tuning == null)
            {
                return RelationshipType.Acquaintance;
            }
            return tuning.RelType;
        }

        public static void UpdateRelationship(GameObject a, GameObject b,
            RelationshipTuning.RelChangeType change, string fromSocial)
        {
            // Does nothing if a has no CharacterInstanceComponent. Otherwise it forwards to the
            // GameObject overload, which ignores NoChange.
            var gameObjComp = a.GetComponent<CharacterInstanceComponent>();
            if (gameObjComp != null)
            {
                gameObjComp.Relationships.UpdateRelationship(b, change, fromSocial);
            }
        }

        /// <summary>
        /// A lookup only: it never creates a relationship, and it returns null at any missing link.
        /// </summary>
        public static Relationship GetRelationship(GameObject a, GameObject b)
        {
            var gameObjComp = a.GetComponent<CharacterInstanceComponent>();
            if (gameObjComp == null)
            {
                return null;
            }
            var rels = gameObjComp.Relationships;
            if (rels == null)
            {
                return null;
            }
            return rels.GetRelationship(Utils.GetCharacterGuid(b));
        }
    }
}
