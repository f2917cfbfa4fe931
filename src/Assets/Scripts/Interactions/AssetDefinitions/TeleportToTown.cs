/*
 * Restores health and teleports the actor to the main entrance of the first placed town hall
 * found, then plays a spin; if no town hall is found, the level's enter point is used instead.
 * GetTownHallLocation walks TownHallCatalogs in order and, within each catalog, the placed object
 * ids from Services.Town. It skips ids that resolve to no object or to one without a
 * BuildingComponent. Test only checks posture.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Service;
using UnityEngine;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Animation;
using System.Collections;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class TeleportToTown : InteractionAssetDefinition
  {
    public Vector3 GetTownHallLocation()
    {
      foreach (CatalogInfo townHallCatalog in this.TownHallCatalogs)
      {
        System.Collections.Generic.List<long> placedObjects = Services.Town.GetPlacedObjects(townHallCatalog.AssetPath);
        if (placedObjects != null && placedObjects.Count > 0)
        {
          foreach (long key in placedObjects)
          {
            UnityEngine.GameObject gameObject = Services.ObjectManager.GetObject(key);
            BuildingComponent buildingComponent = (UnityEngine.Object) gameObject != (UnityEngine.Object) null ? gameObject.GetComponent<BuildingComponent>() : (BuildingComponent) null;
            if ((UnityEngine.Object) buildingComponent != (UnityEngine.Object) null)
            {
              SlotComponent.SlotName mainEntranceSlot = buildingComponent.MainEntranceSlot;
              return buildingComponent.GetComponent<SlotComponent>().GetSlotWorldPosition(mainEntranceSlot);
            }
          }
        }
      }
      // Reached when no catalog has a placed building that is still live, including when
      // TownHallCatalogs is empty.
      return Services.LevelTuning.EnterPoint.position;
    }

    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new TeleportToTown.TeleportToTownInteraction();
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous = false)
    {
      // RequiredActorPosture NONE accepts any posture; otherwise the actor's current posture must
      // match exactly.
      if (this.RequiredActorPosture != PostureType.NONE && actor.GetComponent<PostureComponent>().CurrentPostureType != this.RequiredActorPosture)
        return false;
      return true;
    }

    /// <summary>
    /// Amount passed to ModifyMotive for HEALTH at the start of Run.
    /// </summary>
    public float HealthAdded = 20f;
    public PostureType RequiredActorPosture;
    public CatalogInfo[] TownHallCatalogs;

    private class TeleportToTownInteraction : Interaction
    {
      public override IEnumerator Run()
      {
        TeleportToTown def = this.Definition as TeleportToTown;
        // Health is added before the teleport, and the spin plays only after arriving.
        this.mActorMotiveComponent.ModifyMotive(Motive.HEALTH, def.HealthAdded);
        Vector3 townHallLocation = def.GetTownHallLocation();
        this.mActorRoutingComponent.Teleport(townHallLocation);
        yield return (object) this.PlayAnimation(OneShotAnimState.Spin);
      }
    }
  }
}
