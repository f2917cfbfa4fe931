/*
 * A scenario asset that can apply a building renovation when the scenario starts. It can also
 * spawn an item for a spawned character, make that character an owner of the item and optionally
 * leash the character to a point relative to it. Both steps run before the base ScenarioDefinition
 * behaviour.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.LevelInitialization;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Scenarios
{
  [CreateAssetMenu( fileName = "SpawnItemScenario", menuName = "Catadel/Scenario/Spawn Item", order = 1 )]
  public class SpawnItemScenario : ScenarioDefinition
  {
    [Header( "Item to Spawn or Building Upgrade to Apply" )]
    public string RennovationToApply;
    public CatalogInfo ItemToSpawn = null;
    public bool LeashSpawnedCharToItem = true;
    public Vector3 LeashOffsetFromItem;

    public override void SetupSpawnedCharacter( LevelEventScheduler scheduler, GameObject spawnedChar )
    {
      if (ItemToSpawn != null)
      {
        // The item appears at the character's position. Ownership and the leash are only set up
        // when an item asset is assigned.
        GameObject spawnedItem = LootComponent.SpawnSingleLoot( ItemToSpawn, spawnedChar.transform.position, 0.5f );

        OwnableObjectComponent ownerComponent = spawnedItem.GetComponent<OwnableObjectComponent>();
        if (ownerComponent != null)
        {
          ownerComponent.AddOwner( spawnedChar );
        }

        if (LeashSpawnedCharToItem == true)
        {
          // if this is a challenge or threat we need to run by the item we just spawned
          LeashComponent leash = spawnedChar.GetComponent<LeashComponent>();

          Vector3 pos = spawnedItem.transform.position + LeashOffsetFromItem;

          if (leash != null)
          {            
            // The leash point is the item's position plus LeashOffsetFromItem, with the item's
            // euler angles; characters without a LeashComponent are left unleashed.
            leash.SetLeash(pos, spawnedItem.transform.eulerAngles);
          }
        }
      }

      base.SetupSpawnedCharacter( scheduler, spawnedChar );
    }

    public override bool StartScenario( LevelEventScheduler scheduler, Vector3 position, List<long> spawned )
    {
      // mod building
      if (string.IsNullOrEmpty(RennovationToApply) == false)
      {
        // The renovation goes on the BuildingComponent of the scheduler's own object and is
        // skipped when there is none.
        BuildingComponent buildingComponent = scheduler.gameObject.GetComponent<BuildingComponent>();
        if (buildingComponent != null)
        {
          buildingComponent.CompleteRenovation( RennovationToApply, false );
        }
      }

      return base.StartScenario( scheduler, position, spawned );
    }
  }
}
