/*
 * Tracks one fight as a scene object. It holds the fighting characters by object id, mirrors each
 * membership into the combat service's member-to-situation map, and keeps its own position at the
 * centre of the live members. PeriodicUpdate prunes destroyed members and rebuilds the set of
 * involved factions. It then either pulls nearby eligible fighters in or ends the fight. Ending
 * removes every member and dismisses the player message, then destroys the object, whose OnDestroy
 * unregisters it from the scheduler and the combat service. Members, id and message id are
 * persisted, so Start registers everything again from those fields.
 */
using System.Collections.Generic;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.AutonomySchedulerService;
using Assets.Scripts.Service.Events;
using static Assets.Scripts.Service.FactionManager;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.TownManager;
using Assets.Scripts.Components.Professions;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Combat
{
    public class CombatSituation : MonoBehaviour, IPersistable, ILevelLoadedListener, IPeriodicallyUpdate
    {
        /// <summary>
        /// Radius of the sphere that PeriodicUpdate searches for characters to pull in; zero or
        /// less turns pulling off entirely.
        /// </summary>
        public float AutoPullNearbyHostileRange = 10.0f;

        /// <summary>
        /// Keyed by object id; AddMember uses Dictionary.Add, so adding a member already present
        /// throws instead of replacing.
        /// </summary>
        [PersistedField]
        private Dictionary<long, GameObjectRef> mMembers = new Dictionary<long, GameObjectRef>();
        /// <summary>
        /// Rebuilt from scratch on each PeriodicUpdate and not persisted, so it is empty after
        /// loading until the first update runs.
        /// </summary>
        private HashSet<FactionType> mInvolvedFactions = new HashSet<FactionType>();

        public AudioClip CombatStartSound;
        public AudioClip CombatWinSound;

        public LocalizedString CombatStartMessage;

        [PersistedField]
        private int mId;
        [PersistedField]
        private int mSentCombatMessageId;

        public int Id
        {
            get { return mId; }
        }

        //=========================================================
        //=========================================================
        public void OnCreate( int id )
        {
            mId = id;
            name = "CombatSituation(" + id + ")";
            Services.Combat.AddSituation( mId, this );
        }

        //=========================================================
        //=========================================================
        public bool IsFactionInvolved( FactionType faction )
        {
            return mInvolvedFactions.Contains( faction );
        }

        public void OnLevelLoaded()
        {
            // Running the update right after loading prunes members whose objects no longer exist,
            // and ends the fight at once if it can no longer continue.
            PeriodicUpdate();
        }

        //=========================================================
        //=========================================================
        public bool ContainsMember( long memberId )
        {
            return mMembers.ContainsKey( memberId );
        }

        //=========================================================
        //=========================================================
        public void AddMember( GameObject member, bool autoStartCombat )
        {
            long memberObjectId = Utils.GetObjectId( member );
            // Registering in the service map right away lets Services.Combat.IsInCombat see the
            // new member before the next periodic update.
            mMembers.Add( memberObjectId, new GameObjectRef( member ) );
            Services.Combat.UpdateMemberToSituationId( memberObjectId, mId );
            CenterSituationOnCombatants();
            RemoveRecentlyInCombatBuff( member );

            // The start sound, message and broadcast fire only for a player-faction member joining
            // with autoStartCombat, and only once per situation because the returned message id is
            // stored.
            if ( autoStartCombat && mSentCombatMessageId == 0 && Services.Factions.GetFaction( memberObjectId ) == Services.Factions.PlayerFactionType )
            {
                // Present a chyron message to inform the player of combat
                GlobalGameData.Instance.PlayUISound( CombatStartSound );
                mSentCombatMessageId = Services.Town.AddMessage( new TownMessage( Service.Localization.LocalizeString( CombatStartMessage, member ), memberObjectId, TownMessage.MessageType.Combat ), true );
                BroadcastReceiverComponent.BroadcastEvent( BroadcastEventType.GotInCombat, member, BroadcastReceiverComponent.kDefaultBroadcastRadius );
            }

            // Trigger a combat update to get his icons up in time
            Services.EventsManager.TriggerDelayedEvent( GlobalEventType.kCombatStatusChanged, member.GetInstanceID() );
        }

        //=========================================================
        //=========================================================
        public void RemoveMember( long memberId, bool autoEndCombat )
        {
            if ( mMembers.ContainsKey( memberId ) )
            {
                // Must run before the Remove below, because AddRecentlyInCombatBuff finds the
                // member through mMembers and would do nothing afterwards.
                AddRecentlyInCombatBuff( memberId );
                mMembers.Remove( memberId );
                Services.Combat.UpdateMemberToSituationId( memberId, 0 );

                if( autoEndCombat )
                {
                    // The update can call End, which destroys this object. The character is looked
                    // up afresh afterwards, not read from mMembers.
                    PeriodicUpdate(); // this situation might not have anyone in it - this update should destroy it from the scene
                    // update the combat status of the removed member
                    GameObject character = Services.CharacterManager.GetCharacter(memberId);
                    if ( character != null ) {
                        Services.EventsManager.TriggerDelayedEvent( GlobalEventType.kCombatStatusChanged, character.GetInstanceID() );
                    }
                }
            }
            else
            {
                Debug.LogError( "Trying to remove a member from combat when they weren't even in the situation" );
            }
        }

        //=========================================================
        //=========================================================
        public void Merge( CombatSituation other )
        {
            // Iterates a copy because RemoveMember changes the other situation's dictionary.
            // Passing false stops the other situation from running its own update and ending
            // itself mid-loop. Left empty, it ends on its next PeriodicUpdate because no member
            // makes canStayInCombat true.
            foreach ( GameObjectRef member in other.GetMembersCopy() )
            {
                other.RemoveMember( member.RefId, false );
                GameObject memberInst = member.Get();
                if ( memberInst != null )
                {
                    AddMember( memberInst, false );
                }
            }
            CenterSituationOnCombatants();
        }

        //=========================================================
        //=========================================================
        public void End()
        {
            // Copies the keys first because RemoveMember removes entries from mMembers while the
            // loop runs; each removed member still gets the recently-in-combat buff.
            foreach ( long memberId in new List<long>( mMembers.Keys ) )
            {
                RemoveMember( memberId, false );
            }
			mMembers.Clear();
            if( mSentCombatMessageId != 0 )
            {
                Services.Town.DismissMessage( mSentCombatMessageId );
                mSentCombatMessageId = 0;
            }
            Utils.DestroyObjectSafe( gameObject );
        }

        private void Start()
        {
            // Runs for both new and loaded situations, so the service registration and member
            // mapping are rebuilt from the persisted mId and mMembers.
            Services.Combat.AddSituation( mId, this );

            // update the members
            foreach( GameObjectRef member in GetMembersCopy() )
            {
                Services.Combat.UpdateMemberToSituationId( member.RefId, mId );
            }

            Services.AutonomyScheduler.RegisterPeriodicUpdate(this);
        }

        private void OnDestroy()
        {
            // Clears the mapping for members still held, so the combat service no longer maps
            // their ids to this destroyed situation.
            foreach (GameObjectRef member in GetMembersCopy())
            {
                Services.Combat.UpdateMemberToSituationId(member.RefId, 0);                
            }
            
            Services.AutonomyScheduler.UnRegisterPeriodicUpdate(this) ;
            Services.Combat.RemoveSituation( mId );
        }

        public IEnumerable<GameObjectRef> GetMembersCopy()
        {
            // The copy lets callers remove members while iterating the result.
            return new List<GameObjectRef>(mMembers.Values);
        }

        private void CenterSituationOnCombatants()
        {
            // The first live member sets a one-unit box at its position and later members are
            // encapsulated. For members at x=0 and x=10, the box spans -0.5 to 10 and the centre
            // is x=4.75. With no live members the bounds stay zero and the situation moves to the
            // world origin.
            Bounds bounds = new Bounds( Vector3.zero, Vector3.zero );
            foreach ( GameObjectRef members in mMembers.Values ) {
                GameObject member = members.Get();
                if ( member != null ) {
                    if ( bounds.size == Vector3.zero ) {
                        bounds = new Bounds( member.transform.position, Vector3.one );
                    }
                    else {
                        bounds.Encapsulate( member.transform.position );
                    }
                }
            }
            transform.position = bounds.center;
        }

        private void RemoveRecentlyInCombatBuff(GameObject member)
        {
            BuffComponent buffComponent = member.GetComponent<BuffComponent>();
            if (buffComponent != null)
            {
                buffComponent.RemoveBuff(Services.Combat.RecentlyInCombatBuff);
            }
        }

        private void AddRecentlyInCombatBuff( long memberId )
        {
            GameObjectRef member;
            // Returns quietly if the id is not a member or its object is gone.
            if ( mMembers.TryGetValue( memberId, out member ) )
            {
                GameObject memberInst = member.Get();
                if ( memberInst != null )
                {
                    BuffComponent buffComponent = memberInst.GetComponent<BuffComponent>();
                    if ( buffComponent != null )
                    {
                        buffComponent.AddBuff(Services.Combat.RecentlyInCombatBuff);
                    }
                }
            }
        }

        public void PeriodicUpdate()
        {
            // Clearing first means the faction set reflects only members that are still alive on
            // this update.
            mInvolvedFactions.Clear();
            bool canStayInCombat = false;

            // Other than our initial members, if any player controlled characters show up nearby, we need to pull them into combat
            List<GameObject> nearbyCharacters = new List<GameObject>();
            if ( AutoPullNearbyHostileRange > 0 )
            {
                foreach ( Collider collider in Physics.OverlapSphere( transform.position, AutoPullNearbyHostileRange, Utils.LayersMasks.Character ) )
                {
                    // Several colliders can belong to one character, so each object is listed
                    // once.
                    if ( !nearbyCharacters.Contains( collider.gameObject ) )
                    {
                        nearbyCharacters.Add( collider.gameObject );
                    }
                }
            }

            foreach ( GameObjectRef members in GetMembersCopy() )
            {
                GameObject member = members.Get();
                // Destroyed members are dropped directly, with no buff, since there is no object
                // to receive one.
                if ( member == null )
                {
                    Services.Combat.UpdateMemberToSituationId( members.RefId, 0 );
                    mMembers.Remove( members.RefId );
                }
                else
                {
                    FactionType faction = Services.Factions.GetFaction( members.RefId );
                    // Each new faction is tested against the factions already seen, and testing
                    // stops once one pairing can fight. For members from factions X, X and Y, the
                    // first is tested against an empty set, the second is skipped, and the third
                    // is tested against {X}.
                    if ( !canStayInCombat && !mInvolvedFactions.Contains(faction) )
                    {
                        // if this member is joining the involved factions, see if there is at least one faction combat can continue with
                        canStayInCombat = Services.Factions.CanFightFactionsInList( faction, mInvolvedFactions );
                    }
                    mInvolvedFactions.Add(faction);

                    // no need to check this member for being nearby since they are already in combat
                    nearbyCharacters.Remove( member );
                }
            }

            if(canStayInCombat)
            {
                // pull in nearby characters that are in a fight faction
                foreach ( GameObject nearby in nearbyCharacters )
                {
                    // if a nearby faction is in combat, pull in characters that aren't already
                    FactionType faction = Services.Factions.GetFaction( nearby );
                    // A nearby character joins only if its faction is already in this fight, it is
                    // not in another fight, it can perform the Fight activity, and it has a
                    // posture component whose current posture does not prevent aggro.
                    if ( mInvolvedFactions.Contains( faction ) && !Services.Combat.IsInCombat( nearby ) && Utils.CanPerformActivity( nearby, ProfessionActivity.Fight ) )
                    {
                        PostureComponent posComponent = nearby.GetComponent<PostureComponent>();
                        if ( posComponent != null && !( posComponent.CurrentPosture is IPreventAggroPosture ) )
                        {
                            // autoStartCombat is true here, so a player character pulled in can
                            // trigger the start message if none has been sent yet.
                            AddMember( nearby, true );
                        }
                    }
                }
                CenterSituationOnCombatants();
            }
            else
            {
                // this situation is not going to last
                End();

                // mInvolvedFactions was filled before End ran, so it still records whether the
                // player took part even though the members are gone.
                if ( mInvolvedFactions.Contains( Services.Factions.PlayerFactionType ) )
                {
                    // Play victory sound if player was involved
                    GlobalGameData.Instance.PlayUIJingle( CombatWinSound );

                    if ( Services.Tips != null )
                    {
                        Services.Tips.TryTriggerTip( "Tip_Apprentices" );
                    }
                }
            }
        }
    }
}
