/*
 * Keeps a character's current abilities in a lazily built, deduplicated, sorted list, seeded from
 * the configured Abilities array on first access or on reset. Add or remove calls change that
 * list, and the list variants sort once and then queue an abilities-changed event. The event goes
 * to this object's id and, while a character instance is running, to that instance's id as well.
 * Query methods read the same list, so they also trigger the first seeding.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class AbilitiesComponent : MonoBehaviour, CharacterInstanceComponent.ICharacterInstanceListener
    {
        // Configurable list of all abilities
        public AbilityAssetDefinition[] Abilities;

        // The abilities currently applied to the MonoBehavior instance
        private List<AbilityAssetDefinition> mAbilities;
        /// <summary>
        /// Instance id recorded by OnInstanceStart; zero means no instance is running and
        /// suppresses the second event.
        /// </summary>
        private int mInstanceId;

        public void AddAbilitiesList(IEnumerable<AbilityAssetDefinition> abilities)
        {
            InitializeIfNull();
            
            if (abilities == null)
            {
                return;
            }

            foreach (var ability in abilities)
            {
                // Sorting is deferred here so a batch costs one sort, not one per ability.
                AddAbility(ability, false);
            }

            // List.Sort uses the default comparer, so AbilityAssetDefinition must be comparable or
            // this throws InvalidOperationException.
            mAbilities.Sort();
            if (Services.EventsManager != null)
            {
                // Raised even when nothing in the batch changed the list.
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kAbilitiesChanged, gameObject.GetInstanceID());
                if (mInstanceId != 0)
                {
                    Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kAbilitiesChanged, mInstanceId);
                }
            }
        }

        public void RemoveAbilitiesList(IEnumerable<AbilityAssetDefinition> abilities)
        {
            InitializeIfNull();

            // A null list returns before any event is queued, so resetting with no configured
            // Abilities raises nothing.
            if (abilities == null)
            {
                return;
            }

            foreach (var ability in abilities)
            {
                RemoveAbility(ability, false);
            }

            mAbilities.Sort();
            if (Services.EventsManager != null)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kAbilitiesChanged, gameObject.GetInstanceID());
                if (mInstanceId != 0)
                {
                    Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kAbilitiesChanged, mInstanceId);
                }
            }
        }

        public void AddAbility(AbilityAssetDefinition toAdd, bool reorder = true)
        {
            InitializeIfNull();

            // Contains skips duplicates, so adding the same definition twice leaves one entry.
            if (!mAbilities.Contains(toAdd))
            {
                mAbilities.Add(toAdd);
            }

            if (reorder)
            {
                mAbilities.Sort();
            }
        }

        public void RemoveAbility(AbilityAssetDefinition remove, bool reorder = true)
        {
            // Unlike adding, removal does not seed the defaults, since there is nothing to remove
            // from yet.
            if (mAbilities == null)
            {
                return;
            }

            mAbilities.Remove(remove);

            if (reorder)
            {
                mAbilities.Sort();
            }
        }

        private void InitializeIfNull()
        {
            if (mAbilities == null)
            {
                ResetToDefaultAbilities();
            }
        }

        public void ResetToDefaultAbilities()
        {
            if (mAbilities != null)
            {
                // Clear keeps the same list object, so references returned earlier by
                // GetAvailableAbilities see the reset.
                mAbilities.Clear();
            }
            else
            {
                mAbilities = new List<AbilityAssetDefinition>();
            }

            // By now mAbilities is non-null, so AddAbilitiesList's InitializeIfNull does not
            // recurse.
            AddAbilitiesList(Abilities);
        }

        /// <summary>
        /// Check whether an ability is on the component
        /// </summary>
        public bool HasAbility(string abilityAssetPath)
        {
            foreach (AbilityAssetDefinition toCheck in GetAvailableAbilities())
            {
                // Ordinal, case-sensitive match; a null path matches only an ability whose
                // AssetPath is null.
                if (string.Equals(abilityAssetPath, toCheck.AssetPath))
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerable<AbilityAssetDefinition> GetAvailableAbilities()
        {
            if (mAbilities == null)
            {
                ResetToDefaultAbilities();
            }

            // Returns the live list, so adding or removing while a caller enumerates it makes the
            // enumeration throw.
            return mAbilities;
        }

        public bool HasAnyAbilities()
        {
            InitializeIfNull();
            return mAbilities != null && mAbilities.Count > 0;
        }

        public bool HasUseableAbility()
        {
            foreach (AbilityAssetDefinition ability in GetAvailableAbilities())
            {
                if (ability.CanBeUsed(gameObject))
                {
                    return true;
                }
            }

            return false;
        }

        public void OnInstanceStart(GameObject instance)
        {
            mInstanceId = instance.GetInstanceID();
        }

        public void OnInstanceStop()
        {
            mInstanceId = 0;
        }
    }
}
