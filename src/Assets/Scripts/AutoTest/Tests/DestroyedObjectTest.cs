/*
 * Passes once every object named in TargetNames has been destroyed. Before running, it forces the
 * save's difficulty, turns off weapon crits and dodges, optionally pushes an interaction on
 * Character1, selects an object in the UI and sets the game speed. The result reason reports
 * Character1's remaining health when that character still exists.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.AutoTest.Tests
{
  public class DestroyedObjectTest : BaseTest
  {
    [EnumNoFlags]
    public GameDifficulty OverrideDifficulty = GameDifficulty.Normal;
    public InteractionAssetDefinition InteractionToPushOnCharacter;
    public DateTimeService.GameSpeed GameSpeedToUse = DateTimeService.GameSpeed.Faster;
    public string[] TargetNames;
    public string InitiallySelected;

    public override void SetUp()
    {
      // Set before base.SetUp so it is already in place when the objects are spawned.
      GlobalGameData.Instance.CurrentSaveMetaData.Difficulty = this.OverrideDifficulty;
      base.SetUp();
    }

    public override void OnUpdate()
    {
      bool flag = true;
      foreach (string targetName in this.TargetNames)
      {
        // Unity's bool conversion is false for a destroyed object, so an entry turns false once
        // its target is gone; a name missing from the dictionary throws.
        if ((bool) (Object) this.mSpawnedObjects[targetName])
          flag = false;
      }
      if (!flag)
        return;
      GameObject mSpawnedObject = this.mSpawnedObjects["Character1"];
      if ((Object) mSpawnedObject != (Object) null)
      {
        MotiveComponent component = mSpawnedObject.GetComponent<MotiveComponent>();
        this.SetSuccess(true, "killed targets with HP left " + component.GetMotiveValue(Motive.HEALTH, 0f).ToString());
      }
      else
        this.SetSuccess(true, "All spawned objects destroyed ");
    }

    public override void OnRunStart()
    {
      // These are static flags, so they apply to every weapon, not only to this test's objects.
      WeaponComponent.sAllowCrits = false;
      WeaponComponent.sAllowDodges = false;
      foreach (string targetName in this.TargetNames)
      {
        if ((Object) this.mSpawnedObjects[targetName] == (Object) null)
          this.SetSuccess(false, "failed to spawn an object " + targetName);
      }
      if ((AssetTuningDefinition) this.InteractionToPushOnCharacter != (AssetTuningDefinition) null)
      {
        GameObject mSpawnedObject = this.mSpawnedObjects["Character1"];
        InteractionQueueComponent component = mSpawnedObject.GetComponent<InteractionQueueComponent>();
        InteractionData actorData = new InteractionData(mSpawnedObject, mSpawnedObject, Interaction.InteractionPriority.USER_DIRECTED);
        // Immediate interactions are queued through their definition; others are instanced with
        // Character1 as both actor and target and added to its queue.
        if (this.InteractionToPushOnCharacter is ImmediateInteractionDefinition)
          this.InteractionToPushOnCharacter.Queue(actorData);
        else if (!component.Add(this.InteractionToPushOnCharacter.CreateAndSetupInstance(actorData)))
          this.SetSuccess(false, "failed to queue interaction");
      }
      if (!string.IsNullOrEmpty(this.InitiallySelected))
        Services.UI.SetSelectedObject(this.mSpawnedObjects[this.InitiallySelected].GetObjectId());
      Services.DateTime.RequestGameSpeed(this.GameSpeedToUse);
    }
  }
}
