/*
 * Defines the responder half of a social. SocialBInteraction runs on the target of a SocialA, with
 * roles swapped, and is linked back to the initiator. It optionally routes to face the initiator,
 * sets IsReady, then waits until the initiator has exited, is unlinked, or reports success through
 * OnMasterSuccess; without that success it exits with LINKED_INTERACTION_FAILED.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class SocialB : InteractionAssetDefinition
  {
    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new SocialB.SocialBInteraction();
    }

    public override bool Test(GameObject actor, GameObject target, bool isAutonomous) => true;

    public class SocialBInteraction : Interaction
    {
      private Interaction mMasterInteraction;
      /// <summary>
      /// Replaced by SocialA with its StopDistance + 1 before the responder is queued.
      /// </summary>
      private float mRouteStoppingDistance = 3f;
      public bool ShouldRoute;
      private bool mIsReady;
      protected bool mMasterInteractionSuccess;

      public void Link(Interaction master) => mMasterInteraction = master;

      public void SetLocalizedName(LocalizedString interactionName)
      {
        mCachedInteractionName = Assets.Scripts.Service.Localization.LocalizeString(interactionName, (object) Actor, (object) Target);
      }

      public void SetRouteStoppingDistance(float distance)
      {
        mRouteStoppingDistance = distance;
      }

      public void DeLink() => mMasterInteraction = (Interaction) null;

      public bool IsMasterInteractionFinished()
      {
        // Finished when unlinked, when the master has exited, or when success was reported.
        return mMasterInteraction == null || mMasterInteraction.State == Interaction.InteractionState.EXITED || mMasterInteractionSuccess;
      }

      public bool IsReady => mIsReady;

      public override IEnumerator Run()
      {
        if (ShouldRoute)
        {
          float socialARange = mRouteStoppingDistance;
          // Stops within 0.25 either side of the stopping distance, e.g. 3.75 to 4.25 for a
          // distance of 4.
          yield return RouteTurnToFace(Target, socialARange - 0.25f, socialARange + 0.25f);
          if (HasAnyExitReason)
            yield break;
        }
        // Read through IsReady by the initiator's wait and its readiness checks.
        mIsReady = true;
        mActorRoutingComponent.TurnToFace(Target);
        yield return (object) new WaitUntil(new Func<bool>(this.IsMasterInteractionFinished));
        this.mMasterInteraction = (Interaction) null;
        // An initiator that exits or unlinks without calling OnMasterSuccess leaves this flag
        // false, so the responder fails as well.
        if (!mMasterInteractionSuccess)
          AddExitReason(Interaction.ExitReason.LINKED_INTERACTION_FAILED);
      }

      public virtual void OnBeforePlaySocialAnim() => mActorRoutingComponent.TurnToFace(Target);

      public virtual void OnMasterSuccess() => mMasterInteractionSuccess = true;
    }
  }
}
