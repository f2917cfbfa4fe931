/*
 * Defines a social in which the actor hands the object it is carrying to the target and, when
 * configured, queues a follow-up interaction for the target on that object.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class Social_GiveItem : BasicSocial {
    public class Social_GiveItemInteraction : BasicSocialInteraction {
      public InteractionAssetDefinition ContinuationOnTarget;

      protected override void OnSocialSuccessful() {
        // The carried object is read before PutDown, because after putting it down the actor no
        // longer holds it.
        GameObject carriedObject = CarryPosture.GetCarriedObject(Actor);
        CarryPosture.PutDown(Actor);
        CarryPosture.PickUpCarryTarget(Target, carriedObject);

        // A follow-up needs both a configured continuation and the target's pushed interaction to
        // chain onto; otherwise the handoff happens with no follow-up.
        if (ContinuationOnTarget != null && mPushedInteractionB != null) {
          Interaction continuation = ContinuationOnTarget.CreateAndSetupInstance(new InteractionData(Target, carriedObject, InteractionPriority.USER_DIRECTED));
          mPushedInteractionB.TryPushAsContinuation(continuation);
        }

        base.OnSocialSuccessful();
      }

      protected override bool CheckDistanceCorrect() {
        float distance = Vector3.Distance(Actor.transform.position, Target.transform.position);
        Social_GiveItem def = Definition as Social_GiveItem;
        // Passes only within one unit inside StopDistance, for example 2 to 3 when StopDistance is
        // 3.
        return distance >= def.StopDistance - 1f && distance <= def.StopDistance;
      }

      public override bool IsTargetStillValid(GameObject actor, GameObject target) {
        return target.GetRunningInteractionPriority() <= Priority;
      }
    }

    protected override Interaction CreateInteractionInstance() {
      return new Social_GiveItemInteraction();
    }
  }
}
