/*
 * Spawner that grants loot. Each TrySpawn pays an optional ability cost, rolls loot from LootComp
 * spread within DistributionRadius of that component, and posts a positive town message when one
 * is set. It starts disabled unless StartEnabled is set and LootComp is assigned, and it is
 * enabled once its building completes.
 */
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Spawner
{
  public class LootSpawner : BaseSpawner
  {
    public LootComponent LootComp;
    public AbilityCostTuning Cost;
    public float DistributionRadius = 1;
    public bool StartEnabled = false;
    public LocalizedString MessageOnSpawn;

    private void Awake()
    {
      // Both StartEnabled and an assigned LootComp are needed to begin enabled.
      enabled = StartEnabled && LootComp != null;
    }

    void OnBuildingCompleted()
    {
      mLevelLoaded = true;
      enabled = true;
    }

    public override void TrySpawn()
    {
      if (Cost != null)
      {
        // The cost is charged first, and a failed charge spawns nothing.
        if (!Cost.ConsumeCost())
          return;
      }

      // spawn the loot!
      if (LootComp == null)
        return;
      LootComp.RollAndInstantiateLoot(LootComp.transform.position, DistributionRadius);

      // add a town message saying loot was received
      if (!MessageOnSpawn.IsEmpty)
      {
        Services.Town.AddMessage(new TownManager.TownMessage(Localization.LocalizeString(MessageOnSpawn), gameObject.GetObjectId(), TownManager.TownMessage.MessageType.Positive), true);
      }
    }
  }
}
