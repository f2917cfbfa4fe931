/*
 * A persisted relationship record that one character holds toward another (CharacterA to
 * CharacterB). It stores a value clamped to -100..100, a set of flags, a relationship type derived
 * from the value through the tuning thresholds, the game tick of the last update, and up to three
 * of the most recent socials. Change, AddFlag and RemoveFlag update this record first. Then, only
 * while Services.CharacterManager exists, they copy the resulting absolute value or the full flag
 * set onto the record that B's RelationshipComponent returns for A, which keeps both sides equal.
 * The type field is not persisted, so OnRestore has to recompute it after loading and before
 * RelType is read.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace Assets.Scripts.Components.Relationships
{
    [PersistedClass]
    public class Relationship
    {
        /// <summary>
        /// A new record starts at value 0 with only HAS_MET set. mRelType keeps its default of 0,
        /// which is Acquaintance, and no update time is recorded yet (-1).
        /// </summary>
        public Relationship(Guid a, Guid b)
        {
            mCharacterA = a;
            mCharacterB = b;
            mRelValue = 0;
            mFlags = RelationshipFlags.HAS_MET;
        }

        public Guid CharacterA
        {
            get
            {
                return mCharacterA;
            }
        }

        public Guid CharacterB
        {
            get
            {
                return mCharacterB;
            }
        }

        public int RelValue
        {
            get
            {
                return mRelValue;
            }
        }

        public RelationshipFlags Flags
        {
            get
            {
                return mFlags;
            }
        }

        public RelationshipTuning.RelationshipType RelType
        {
            get
            {
                return mRelType;
            }
        }

        public long TimeOfLastUpdate
        {
            get
            {
                return mTimeOfLastUpdate;
            }
        }

        /// <summary>
        /// The newest social goes to index 0 and the oldest falls off past three. Example: [C,B,A]
        /// plus D becomes [D,C,B,A], then A is removed, giving [D,C,B]. A social used twice appears
        /// twice.
        /// </summary>
        public void OnSocialPerformed(string social)
        {
            if (mLastSocialsUsed == null)
            {
                mLastSocialsUsed = new List<string>();
            }

            mLastSocialsUsed.Insert(0, social);
            if (mLastSocialsUsed.Count > kMaxSocialsRemembered)
            {
                mLastSocialsUsed.RemoveAt(mLastSocialsUsed.Count - 1);
            }
        }

        /// <summary>
        /// A list that is null, either never created or cleared, means no social counts as recent.
        /// </summary>
        public bool IsInListOfSocialsUsed(string social)
        {
            return (mLastSocialsUsed != null && mLastSocialsUsed.Contains(social));
        }

        public void ClearSocialsUsed()
        {
            // Setting the list to null, rather than emptying it, matches the field's
            // DefaultValue(null). OnSocialPerformed recreates the list on demand.
            mLastSocialsUsed = null;
        }

        /// <summary>
        /// HasFlag needs every bit of the argument to be set, while HasAnyFlag needs just one. With
        /// only HAS_MET set, a set made of HAS_MET plus another flag fails HasFlag and passes
        /// HasAnyFlag.
        /// </summary>
        public bool HasFlag(RelationshipFlags flag)
        {
            return ((mFlags & flag) == flag);
        }

        public bool HasAnyFlag(RelationshipFlags flagSet)
        {
            return ((mFlags & flagSet) != 0);
        }

        public void AddFlag(RelationshipFlags singleFlag)
        {
            // The local change is kept even when mirroring is skipped. The mirror copies the whole
            // mFlags value, so it overwrites whatever flags B's record held.
            SetFlags(mFlags | singleFlag);

            if (Services.CharacterManager != null)
            {
                //NOTE: mCharacterB  -- The character that's getting the flag set is the OTHER character
                SetOtherFlags();
            }
            else
            {
                Debug.Log("Attempting to add flags outside of a level. Not yet supported!");
            }
        }

        public void RemoveFlag(RelationshipFlags singleFlag)
        {
            // This mirrors AddFlag: the bit is cleared locally, then the full set is copied to the
            // other side.
            SetFlags(mFlags & ~singleFlag);

            if (Services.CharacterManager != null)
            {
                //NOTE: mCharacterB  -- The character that's getting the flag set is the OTHER character
                SetOtherFlags();
            }
            else
            {
                Debug.Log("Attempting to remove flags outside of a level. Not yet supported!");
            }
        }

        public void Change(RelationshipTuning.RelChangeType change)
        {
            int relChangeAmt = GlobalGameData.Tuning.RelationshipData.GetChangeValue(change);
            // Example: a value of 95 with a change amount of +10 clamps to 100, and -100 with any
            // negative amount stays at -100.
            int newValue = Mathf.Clamp(mRelValue + relChangeAmt, kMinRel, kMaxRel);

            // This is captured before SetValue, because SetValue rewrites mRelType. The later
            // comparison can then detect a threshold crossing.
            RelationshipTuning.RelationshipType oldRelType = RelType;

            SetValue(newValue);

            if (Services.CharacterManager != null)
            {
                //NOTE: mCharacterB  -- The character that's getting the flag set is the OTHER character
                CharacterDescriptionComponent otherGuy = Services.CharacterManager.GetCharacterDescription(mCharacterB);

                // Try and find them outside we found nothing in the level.
                if (otherGuy == null)
                {
                    // If the other character isn't found through the level's character manager,
                    // the global character data is tried next.
                    otherGuy = GlobalGameData.Instance.CharactersData.GetCharacterDescription(mCharacterB);
                }

                if (otherGuy == null)
                {
                    Debug.Log("Attempting to change relationships when the other character's description doesn't exist anymore?! Not supported");
                    // Returning early here leaves this side's new value in place but B's side
                    // unchanged, and no event is raised.
                    return;
                }

                RelationshipComponent otherRelationshipComp = otherGuy.GetComponent<RelationshipComponent>();
                if (otherRelationshipComp == null)
                {
                    Debug.Log("Attempting to access a relationship when the other character " + otherGuy + " doesn't have a relationship component. Not Supported.");
                    return;
                }

                Relationship otherRelationship = otherRelationshipComp.GetRelationship(mCharacterA, true);
                // B receives the same absolute value, not the delta, so both records stay
                // identical after a change made from either side.
                otherRelationship.SetValue(newValue);

                // Only this side's type is compared. B's type comes from the same value through
                // the same tuning, so it matches.
                if (oldRelType != RelType)
                {
                    TriggerRelationshipChangedEvent();
                }
            }
            else
            {
                Debug.Log("Attempting to change relationships outside of a level. Not yet supported!");
            }
        }

        /// <summary>
        /// Each character found in the level gets an event addressed to its own instance ID,
        /// carrying the other character's object. If only one is found, that one's event wraps a
        /// null object.
        /// </summary>
        public void TriggerRelationshipChangedEvent()
        {
            if (Services.CharacterManager != null)
            {
                GameObject charA = Services.CharacterManager.GetCharacter(mCharacterA);
                GameObject charB = Services.CharacterManager.GetCharacter(mCharacterB);

                if (charA!=null)
                {
                    Services.EventsManager.TriggerEvent(GlobalEventType.kRelationshipTypeChanged, new GameObjectEventData(charB), (int)charA.GetInstanceID());
                }
                if (charB != null)
                {
                    Services.EventsManager.TriggerEvent(GlobalEventType.kRelationshipTypeChanged, new GameObjectEventData(charA), (int)charB.GetInstanceID());
                }
            }
        }

        /// <summary>
        /// This rebuilds the unpersisted type from the restored value through the tuning
        /// thresholds.
        /// </summary>
        public void OnRestore()
        {
            //since I'm not serializing Rel Type do the conversion back
            RelationshipTuning.RelationshipTypeData data = GlobalGameData.Tuning.RelationshipData.GetRelationshipTypeData(mRelValue);
            mRelType = data.RelType;
        }

        /// <summary>
        /// SetValue does no clamping, so callers pass a value that is already in range, as Change
        /// does. It also refreshes the type and the last-update tick.
        /// </summary>
        protected void SetValue(int newValue)
        {
            mRelValue = newValue;
            
            RelationshipTuning.RelationshipTypeData data = GlobalGameData.Tuning.RelationshipData.GetRelationshipTypeData(mRelValue);
            mRelType = data.RelType;

            mTimeOfLastUpdate = Services.DateTime.GameTicksElapsed;
        }

        private void SetOtherFlags()
        {
            CharacterDescriptionComponent otherGuy = Services.CharacterManager.GetCharacterDescription(mCharacterB);
            if (otherGuy == null)
            {
                otherGuy = GlobalGameData.Instance.CharactersData.GetCharacterDescription(mCharacterB);
            }
            if (otherGuy == null)
            {
                Debug.Log("Attempting to set flags when the other character's description doesn't exist anymore?! Not supported");
                return;
            }
            RelationshipComponent otherRelationshipComp = otherGuy.GetComponent<RelationshipComponent>();
            if (otherRelationshipComp == null)
            {
                Debug.Log("Attempting to access a relationship when the other character " + otherGuy + " doesn't have a relationship component. Not Supported.");
                return;
            }
            // The whole flag set is copied, so B's flags end up equal to this record's flags.
            otherRelationshipComp.GetRelationship(mCharacterA, true).SetFlags(mFlags);
        }

        protected void SetFlags(RelationshipFlags flagSet)
        {
            mFlags = flagSet;
            mTimeOfLastUpdate = Services.DateTime.GameTicksElapsed;
        }

        /// <summary>
        /// While the level isn't instantiated, -1 stands for an unknown last-update time. On
        /// instantiation the clock restarts at the current tick.
        /// </summary>
        public void OnLevelInstantiationChanged(bool isInstantiated)
        {
            //if we were just instantiated, assume that the last update time is now
            if(isInstantiated)
            {
                mTimeOfLastUpdate = Services.DateTime.GameTicksElapsed;
            }
            //if we're going away, just reset the time of last update (since we make no effort to update during a level transition)
            else
            {
                mTimeOfLastUpdate = -1;
            }
        }

        private const int kMinRel = -100;
        private const int kMaxRel = 100;
        private const int kMaxSocialsRemembered = 3;

        private Guid mCharacterA;
        private Guid mCharacterB;
        private int mRelValue;
        private RelationshipFlags mFlags;

        [DefaultValue(null)]
        private List<string> mLastSocialsUsed;

        /// <summary>
        /// This is marked not persisted and is rebuilt by OnRestore or SetValue.
        /// </summary>
        [NotPersisted]
        public RelationshipTuning.RelationshipType mRelType;

        private long mTimeOfLastUpdate = -1;
    }
}
