/*
 * Pushes InteractionToPush with Character1 as actor and the object named TargetName as target at
 * user-directed priority, then finishes when that interaction reaches EXITED, passing or failing
 * with its IsSuccess.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Interactions;
using UnityEngine;

namespace Assets.Scripts.AutoTest.Tests
{
  public class PerformedInteractionTest : BaseTest
  {
    public InteractionAssetDefinition InteractionToPush;
    public string TargetName;
    private Interaction mPushedInteraction;

    public override void OnUpdate()
    {
      if (this.mPushedInteraction.State != Interaction.InteractionState.EXITED)
        return;
      // A failed run reports its ExitReasons; a successful one leaves the reason null.
      this.SetSuccess(this.mPushedInteraction.IsSuccess, this.mPushedInteraction.IsSuccess ? (string) null : " interaction failed with exit reason " + this.mPushedInteraction.ExitReasons.ToString());
    }

    public override void OnRunStart()
    {
      GameObject mSpawnedObject = this.mSpawnedObjects["Character1"];
      InteractionQueueComponent component = mSpawnedObject.GetComponent<InteractionQueueComponent>();
      InteractionData actorData = new InteractionData(mSpawnedObject, this.mSpawnedObjects[this.TargetName], Interaction.InteractionPriority.USER_DIRECTED);
      this.mPushedInteraction = this.InteractionToPush.CreateAndSetupInstance(actorData);
      if (component.Add(this.mPushedInteraction))
        return;
      this.SetSuccess(false, "failed to queue interaction");
    }
  }
}
