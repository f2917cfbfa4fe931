// Saves' assets: the starting camp a new game of a level begins with (its catalog and the
// ability that places it, which TownManager hands to the build state while the level waits), and the meadow's objectives
// (citizens in town, a visit to the old oak).
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Objectives.Definitions;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;
using UnityEngine.AI;

namespace Catizens.Host
{
    public static partial class Content
    {
        public static CatalogInfo StartingCamp { get; private set; }
        public static UserlessPlaceObjectAbility PlaceStartingCamp { get; private set; }
        public const string OldOakZone = "OldOak";

        public static ObjectiveAssetDefinition[] MeadowObjectives { get; private set; }

        static partial void RegisterSaves(TuningService tuning)
        {
            // The build state's placing texts (Building's build panel sets the same), which the camp's placement shows first.
            tuning.PlaceInstruction = L("Place {0.String}");
            tuning.BuildInstructionObjectPlacer = L("Left-click to place, right-click to turn");

            StartingCamp = Add("Tuning/Catalog/StartingCamp", Catalog("Starting Camp", PersistableParentType.BUILDINGS, MakeStartingCamp()));
            PlaceStartingCamp = Add("Tuning/Abilities/PlaceStartingCamp", Named(Unity.Asset<UserlessPlaceObjectAbility>("PlaceStartingCamp"), a =>
            {
                a.Name = L("Starting Camp");
                a.Description = L("Where the town begins");
                a.PlacedItemCatalog = StartingCamp;
                a.PlacerToCreate = ObjectPlacer.PlacerType.StartingCamp;
                a.Category = InBuildState.BuildCategory.Building;
            }));

            MeadowObjectives = new ObjectiveAssetDefinition[]
            {
                Add("Tuning/Objectives/MeadowCitizens", Named(Unity.Asset<FactionCountObjective>("MeadowCitizens"), o =>
                {
                    o.Name = L("Have {0.Number} citizens");
                    o.Description = L("{0.Number} of {1.Number} citizens live in the town");
                    o.FactionsToCheck = new[] { FactionManager.FactionType.PLAYER };
                    o.TotalCount = 3;
                    o.Comparison = ComparisonType.GreaterThanOrEqual;
                    o.UpdateOnEvent = GlobalEventType.kPlayerControllableCharacterAdded;
                })),
                Add("Tuning/Objectives/MeadowOldOak", Named(Unity.Asset<EnterZoneObjective>("MeadowOldOak"), o =>
                {
                    o.Name = L("Visit the old oak");
                    o.Description = L("Send a citizen to the old oak at the meadow's edge");
                    o.ZoneName = OldOakZone;
                    o.UseHasEverBeenMet = true;
                    o.UpdateOnEvent = GlobalEventType.kZoneTriggered;
                })),
            };
        }

        // A tent and a fire on a 4 m square that cats walk around; once the town has begun it sees 10 m of the fog around it.
        private static GameObject MakeStartingCamp()
        {
            GameObject go = Unity.Prefab("StartingCamp", typeof(PlaceableObjectComponent), typeof(BoxCollider), typeof(NavMeshObstacle), typeof(FoW.FogOfWarUnit));
            go.layer = Utils.Layers.Building;
            go.GetComponent<PlaceableObjectComponent>().PlacementBlockers = new[]
            {
                new PlaceableObjectComponent.PlacementBox { Center = new Vector3(0f, 1f, 0f), Size = new Vector3(4f, 2f, 4f) },
            };
            go.GetComponent<BoxCollider>().size = new Vector3(4f, 2f, 4f);
            go.GetComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
            NavMeshObstacle obstacle = go.GetComponent<NavMeshObstacle>();
            obstacle.shape = NavMeshObstacleShape.Box;
            obstacle.size = new Vector3(4f, 2f, 4f);
            obstacle.center = new Vector3(0f, 1f, 0f);
            obstacle.carving = true;
            go.GetComponent<FoW.FogOfWarUnit>().radius = 10f;
            go.GetComponent<FoW.FogOfWarUnit>().enabled = false;
            return go;
        }
    }
}
