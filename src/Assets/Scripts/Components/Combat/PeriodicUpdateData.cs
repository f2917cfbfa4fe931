/*
 * Caches per-update queries about the characters around one actor for a given number of elapsed
 * hours. The physics sphere query runs at most once per instance. The first call to any character
 * getter then sorts the results in one pass into all nearby characters, faction-friendly ones and
 * faction-hostile ones. Later getters return the cached lists, so a fresh instance is needed to
 * see new positions.
 */
using Assets.Scripts.Components.Character;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.FactionManager;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Components.Character
{
    public class PeriodicUpdateData
    {
        public CharacterInstanceComponent ActorInst {get;private set;}
        public float HoursElapsed {get;private set;}
        private Collider[] mNearbyColliders;
        private List<CharacterInstanceComponent> mCharactersNearby;
        private List<CharacterInstanceComponent> mFactionFriendlyCharactersNearby;
        private List<CharacterInstanceComponent> mFactionHostileCharactersNearby;

        public PeriodicUpdateData( CharacterInstanceComponent actor, float hours )
        {
            ActorInst = actor;
            HoursElapsed = hours;
        }

        public Collider[] GetNearbyColliders()
        {
            if(mNearbyColliders == null)
            {
                // The radius comes from the actor and is cast to float for the physics call; the
                // result is reused for this instance's lifetime.
                mNearbyColliders = Physics.OverlapSphere( ActorInst.transform.position, (float)ActorInst.PeriodicUpdateNearbyCharactersRadius, Utils.LayersMasks.Character );
            }
            return mNearbyColliders;
        }

        public IEnumerable<CharacterInstanceComponent> GetCharactersNearby()
        {
            if(mCharactersNearby == null)
            {
                mCharactersNearby = new List<CharacterInstanceComponent>();
                mFactionFriendlyCharactersNearby = new List<CharacterInstanceComponent>();
                mFactionHostileCharactersNearby = new List<CharacterInstanceComponent>();
                foreach (Collider nearbyCharCollider in GetNearbyColliders())
                {
                    CharacterInstanceComponent nearbyCharInst = nearbyCharCollider.GetComponent<CharacterInstanceComponent>();
                    // Skips colliders without a character instance and the actor itself.
                    if(nearbyCharInst != null && nearbyCharInst != ActorInst)
                    {
                        mCharactersNearby.Add(nearbyCharInst);
                        // The reaction is looked up with the nearby character first and the actor
                        // second. Reactions other than FRIENDLY or HOSTILE only land in the
                        // general list.
                        FactionReaction reaction = Services.Factions.GetFactionReaction(nearbyCharCollider.gameObject, ActorInst.gameObject);
                        if(reaction == FactionReaction.FRIENDLY)
                        {
                            mFactionFriendlyCharactersNearby.Add(nearbyCharInst);
                        }
                        else if(reaction == FactionReaction.HOSTILE)
                        {
                            mFactionHostileCharactersNearby.Add(nearbyCharInst);
                        }
                    }                    
                }
            }

            return mCharactersNearby;
        }

        public List<CharacterInstanceComponent> GetFriendlyCharactersNearby()
        {
            if(mFactionFriendlyCharactersNearby==null)
            {
                // Called for its side effect of filling all three lists.
                GetCharactersNearby();
            }
            return mFactionFriendlyCharactersNearby;
        }

        public List<CharacterInstanceComponent> GetHostilesNearby()
        {
            if(mFactionHostileCharactersNearby==null)
            {
                GetCharactersNearby();
            }
            return mFactionHostileCharactersNearby;
        }
    }
}
