/*
 * Applies a one-off setup to an NPC in a single step. If the actor has a scenario scheduler whose
 * object holds a building, the named renovation is completed. ItemToSpawn is dropped as loot at
 * the actor, owned by it and used to anchor its leash, and a named talent is set to rank 1.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using static Assets.Scripts.Service.ScenarioManager;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Catalog;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class NPCSetUpProfession: InteractionAssetDefinition
	{
		public string RennovationToApply;
		public CatalogInfo ItemToSpawn;
		public int AppliedTalentChoice = -1;
		public string AppliedTalentTier;
		public string AppliedTalentName;

		protected override Interaction CreateInteractionInstance()
		{
			return new NPCSetUpProfessionInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			return true;
		}

		private class NPCSetUpProfessionInteraction: Interaction
		{
			public override IEnumerator Run()
			{
				NPCSetUpProfession definition = Definition as NPCSetUpProfession;
				IScenarioScheduler scheduler = Services.Scenarios.GetScheduler(Actor);
				if(scheduler != null)
				{
					GameObject schedulerObject = scheduler.gameObject;
					// An empty or null renovation name skips this, as does a scheduler object
					// without a BuildingComponent.
					if(!string.IsNullOrEmpty(definition.RennovationToApply))
					{
						BuildingComponent building = schedulerObject.GetComponent<BuildingComponent>();
						if(building != null)
						{
							building.CompleteRenovation(definition.RennovationToApply);
						}
					}
				}

				if(definition.ItemToSpawn != null)
				{
					GameObject gameObject = LootComponent.SpawnSingleLoot(definition.ItemToSpawn, Actor.transform.position, 0f);
					OwnableObjectComponent ownableObject = gameObject.GetComponent<OwnableObjectComponent>();
					if(ownableObject != null)
					{
						ownableObject.AddOwner(Actor);
					}
					LeashComponent leash = Actor.GetComponent<LeashComponent>();
					if(leash != null)
					{
						// The leash point lies 2 units ahead of the spawned item along its forward
						// axis, with the item's rotation.
						leash.SetLeash(gameObject.transform.position + gameObject.transform.forward * 2.0f, gameObject.transform.eulerAngles);
					}
				}

				if (!string.IsNullOrEmpty(definition.AppliedTalentName))
				{
					// Only AppliedTalentName is used, and the rank set is always 1.
					mActorProfessionComponent.SetTalentRank(definition.AppliedTalentName, 1);
				}

				yield break;
			}
		}
	}
}
