/*
 * Tracks which characters own an object, up to MaxOwners Guids, under one OwnershipType category.
 * Adding and removing owners is kept in step with each character's own owned-item record through
 * CharacterInstanceComponent. After a level load, OnLevelLoaded rebuilds those records from the
 * persisted list and drops owners who already hold another object of the same category.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class OwnableObjectComponent : MonoBehaviour, IPersistable, ILevelLoadedListener
    {
        public enum OwnershipType
        {
            Unknown,
            House,
            Bed,
            Object,
            Quest_Object,
            Tombstone,
            Role_Scheduler
        }

        public int MaxOwners = 1;
        public OwnershipType Ownership;
        public IEnumerable<Guid> Owners { get { return mOwners; } }

        [PersistedField]
        private List<Guid> mOwners = new List<Guid>();

        // Functions

        public bool AddOwner(GameObject actor)
        {
            CharacterInstanceComponent character = actor.GetComponent<CharacterInstanceComponent>();
            if (character == null)
            {
                return false;
            }
            Guid guid = character.Description.GuidId;
            if (mOwners.Contains(guid))
            {
                return false;
            }
            if (mOwners.Count >= MaxOwners)
            {
                return false;
            }
            if (character.GetOwnedItem(Ownership) != null)
            {
                Debug.LogWarning("Trying to add owner " + actor + " to ownership of " + name + " when they already own an object of the same type");
                return false;
            }
            mOwners.Add(guid);
            character.SetOwnedItem(this);

            return true;
        }

        /// <summary>
        /// Appends the Guid without the duplicate, capacity or per-character checks and without
        /// updating the character's record.
        /// </summary>
        public void ForceSetOwnerNoSideEffects(Guid guid)
        {
            mOwners.Add(guid);
        }

        public void ClearAllOwners()
        {
            // Iterates a copy because RemoveOwner removes entries from mOwners.
            foreach (Guid owner in new List<Guid>(mOwners))
            {
                RemoveOwner(owner);
            }
        }

        /// <summary>
        /// Unknown Guids are ignored. A character that cannot be found is still removed from the
        /// list, just without relinquishing on the character side.
        /// </summary>
        public void RemoveOwner(Guid guid)
        {
            if (mOwners.Contains(guid) == false)
            {
                return;
            }

            GameObject character = Services.CharacterManager.GetCharacter(guid);
            if (character != null)
            {
                character.GetComponent<CharacterInstanceComponent>().RelinquishOwnership(Ownership);
            }

            mOwners.Remove(guid);
        }

        /// <summary>
        /// Returns Guid.Empty when there is no owner.
        /// </summary>
        public Guid GetFirstOwner()
        {
            if (mOwners.Count > 0)
            {
                return mOwners[0];
            }
            return Guid.Empty;
        }

        public bool HasOwner()
        {
            return mOwners.Count > 0;
        }

        public bool IsOwner(GameObject actor)
        {
            CharacterInstanceComponent character = actor.GetComponent<CharacterInstanceComponent>();
            if (character == null)
            {
                return false;
            }
            Guid guid = character.Description.GuidId;
            return mOwners.Contains(guid);
        }

        /// <summary>
        /// Owners that cannot be found are kept in the list but not bound. The removal is done in a
        /// second loop because mOwners cannot be changed while the foreach walks it.
        /// </summary>
        public void OnLevelLoaded()
        {
            //if the owner already owns another object of this type, force owner off
            List<Guid> invalidOwnerships = new List<Guid>();
            foreach (Guid guid in mOwners)
            {
                GameObject character = Services.CharacterManager.GetCharacter(guid);
                if (character != null)
                {
                    CharacterInstanceComponent characterComp = character.GetComponent<CharacterInstanceComponent>();
                    GameObject currentObject = characterComp.GetOwnedItem(Ownership);
                    if (currentObject != null && currentObject != gameObject)
                    {
                        Debug.Log(characterComp + " owns " + currentObject + " but also wants to own " + gameObject + ". Will not own the latter.", gameObject);
                        invalidOwnerships.Add(guid);
                        continue;
                    }
					
                    characterComp.SetOwnedItem(this);
                }
            }
            foreach (Guid guid in invalidOwnerships)
            {
                mOwners.Remove(guid);
            }
        }
    }
}
