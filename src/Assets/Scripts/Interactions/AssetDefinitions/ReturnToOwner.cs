/*
 * Makes a character take the target object back to its owner. If the target is the actor's own
 * quest-object item, it is turned in on the spot: an event fires, an animation plays, and the
 * object is destroyed. Otherwise the first owner id that resolves to a live character becomes the
 * destination. The actor chases that moving character, then pushes the ReturnObjectSocial
 * give-item interaction as a continuation. The continuation is told to come back to this
 * definition on the target when that social is a Social_GiveItemInteraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Animation;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	/// <summary>
	/// Interaction which causes a character return an object to its owner
	/// </summary>
    public class ReturnToOwner : InteractionAssetDefinition
    {
        private class ReturnToOwnerInteraction : Interaction
        {
			public override IEnumerator Run()
			{
				ReturnToOwner def = Definition as ReturnToOwner;

				GameObject itemToReturn = mActorCharacterInstance.GetOwnedItem(OwnableObjectComponent.OwnershipType.Quest_Object);
				GameObject theTarget = Target;
				// The target counts as the actor's quest item only when it is the exact GameObject
				// the actor owns as a Quest_Object.
				if (itemToReturn == theTarget)
				{
					// The event carries the returned object and is keyed to the actor's instance
					// id.
					Services.EventsManager.TriggerEvent(GlobalEventType.kTurnedInQuestItem, new GameObjectEventData(theTarget), Actor.GetInstanceID());
					//play return item anim
					PlayAnimation(OneShotAnimState.Spin);
					// The target is unlinked from the interaction before it is destroyed.
					UnlinkTarget();
					Utils.DestroyObjectSafe(theTarget);
					yield break;
				}

				
				OwnableObjectComponent ownableObjectComponent = theTarget.GetComponent<OwnableObjectComponent>();
				GameObject owner = null;
				if (ownableObjectComponent != null)
				{
					// Owners are checked in order; ids with no matching character are skipped and
					// the first match is used.
					foreach (System.Guid id in ownableObjectComponent.Owners)
					{
						GameObject getObj = Services.CharacterManager.GetCharacter(id);
						if (getObj != null)
						{
							owner = getObj;
							break;
						}
					}
				}
				// No reachable owner means the object cannot be returned, so it is destroyed and
				// the interaction fails.
				if (owner == null)
				{
					AddExitReason(ExitReason.GENERIC_FAILURE);
					UnlinkTarget();
					Utils.DestroyObjectSafe(theTarget);
					yield break;
				}



				//approach owner (moving destination)
				RouteToMovingDestinationPlanner planner = new RouteToMovingDestinationPlanner();
				planner.SetCheckDestinationInterval(.5f);
				// The destination is re-evaluated every half second because the owner may move
				// during the approach.
				planner.ChaseDestination(owner, 1.0f, 5.0f, 0.0f, null, null, 0, Mathf.PI * 2);
				yield return planner.ExecuteRoute(this, Actor.GetComponent<RoutingComponent>(), ReferenceListComponent.ReferenceType.GENERIC);
				if (HasAnyExitReason)
				{
					yield break;
				}

				//give item
				Interaction giveInteraction = def.ReturnObjectSocial.CreateAndSetupInstance(new InteractionData(Actor, owner, Interaction.InteractionPriority.USER_DIRECTED));

				// Only a give-item social can take ContinuationOnTarget; any other social is
				// pushed without it.
				Social_GiveItem.Social_GiveItemInteraction giveInteractionObj = giveInteraction as Social_GiveItem.Social_GiveItemInteraction;
				if (giveInteractionObj != null)
				{
					giveInteractionObj.ContinuationOnTarget = def;
				}

				// A rejected continuation marks this interaction as failed.
				if (!TryPushAsContinuation(giveInteraction))
				{
					AddExitReason(ExitReason.GENERIC_FAILURE);
				}
			}
		}

        /// <summary>
        /// Social interaction used for the hand-over; it is targeted at the owner with
        /// user-directed priority.
        /// </summary>
        public InteractionAssetDefinition ReturnObjectSocial;

        protected override Interaction CreateInteractionInstance()
        {
            return new ReturnToOwnerInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }
    }
}
