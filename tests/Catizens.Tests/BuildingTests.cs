// Building the town (J24-J29), played through the build panel, the placers and the placed objects' abilities on the host's level.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Catizens.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Catizens.Tests
{
    public class BuildingTests
    {
        private const string HouseRow = "BuildingList/Rows/BuildItemRow(Clone)";
        private const string RoadRow = "InfrastructureList/Rows/BuildItemRow(Clone)";
        private const string BridgeRow = "InfrastructureList/Rows/BuildItemRow(Clone)[2]";
        private const string FlowerPotRow = "DecorationList/Rows/BuildItemRow(Clone)";
        // The house's abilities on the ability bar of the selected object, in their order.
        private const string ChooseResidents = "ObjectDetails/Abilities/AbilityButton(Clone)";
        private const string AddPorch = "ObjectDetails/Abilities/AbilityButton(Clone)[2]";
        private const string PaintRoof = "ObjectDetails/Abilities/AbilityButton(Clone)[3]";
        private const string RebuildInStone = "ObjectDetails/Abilities/AbilityButton(Clone)[4]";
        private const string Demolish = "ObjectDetails/Abilities/AbilityButton(Clone)[5]";

        public BuildingTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void J24_PlacesWhatThePanelOffersAndRefusesWhatItCannot()
        {
            Game.Start(Level.SceneName);
            Heard placed = Heard.Listen(GlobalEventType.kObjectPlaced);

            Play.Lines("click Build", "click " + HouseRow, "click BuildButton", "left 0 -5");
            Play.Output = new StringWriter();
            Play.Lines("screen", "click BuildButton", "left -7 -5");                        // 8 wood left: not enough for a second
            Play.Lines("click " + FlowerPotRow, "click BuildButton", "left 0 -5");         // on the house site: blocked
            Play.Lines("click BuildButton", "left 3 0");
            Play.Lines("click " + RoadRow, "click BuildButton", "left -4 0 -4 -4");
            Play.Lines("click " + BridgeRow, "click BuildButton", "left -8 2 -8 -6");

            BuildingComponent house = Assert.Single(Object.FindObjectsOfType<BuildingComponent>());
            Assert.True(house.CanBeConstructed && !house.IsConstructionComplete());
            Assert.Equal(2, Services.InventoryManager.GetCount(InventoryItemType.WOOD));
            Assert.Equal(95, Services.InventoryManager.GetCount(InventoryItemType.GOLD));
            Assert.Equal(new Vector3(3f, 0f, 0f), Assert.Single(Object.FindObjectsOfType<DecorationComponent>()).transform.position);
            Assert.Equal(4f, Assert.Single(Object.FindObjectsOfType<RoadComponent>()).GetLength());
            Assert.Equal(8, Services.InventoryManager.GetCount(InventoryItemType.STONE));
            Assert.Equal(8f, Assert.Single(Object.FindObjectsOfType<BridgeComponent>()).GetLength());
            Assert.Contains("[button (disabled)] House", Play.Output.ToString());
            Assert.Equal(4, placed.Count);
            Assert.Equal(4f, Services.Town.Popularity);
        }

        [Fact(Skip = "citizens work once they have a mood (Life)")]
        public void J25_CitizensBuildTheSiteUntilItIsComplete()
        {
            Game.Start(Level.SceneName);
            Play.Lines("click Build", "click " + HouseRow, "click BuildButton", "left 0 -5", "click Close", "hours 5");
            Play.Output = new StringWriter();
            Play.Lines("left House(Clone)", "screen");

            BuildingComponent house = Object.FindObjectOfType<BuildingComponent>();
            Assert.True(house.IsConstructionComplete());
            Assert.Contains(house.GetObjectId(), Services.Town.GetPlacedObjects(Content.House.AssetPath));
            Assert.NotNull(house.GetComponentInChildren<Assets.Scripts.Components.Inventory.PopulationModifierComponent>());
            Assert.Contains("[image] health 100%", Play.Output.ToString());
            Assert.Contains("Citizens 2 / 5", Play.Output.ToString());
        }

        [Fact]
        public void J26_MovesSellsPaintsReplacesAndDemolishes()
        {
            Game.Start(Level.SceneName, () => { BuiltHouse("House", -5f); BuiltHouse("Cottage", -12f); });
            Play.Lines("click Build", "click " + FlowerPotRow, "click BuildButton", "left 3 0");
            Play.Lines("click MoveDecoration", "left FlowerPot(Clone)", "left 5 1");
            Assert.Equal(new Vector3(5f, 0f, 1f), Object.FindObjectOfType<DecorationComponent>().transform.position);
            Play.Lines("click MoveDecoration", "right FlowerPot(Clone)", "click ACCEPT", "click Cancel", "click Close");
            Assert.Null(Object.FindObjectOfType<DecorationComponent>());
            Assert.Equal(97, Services.InventoryManager.GetCount(InventoryItemType.GOLD));

            Play.Lines("left House", "click " + PaintRoof, "click Content/ItemDialogRow(Clone)[2]", "click ACCEPT");
            Assert.Equal("Blue", GameObject.Find("House").GetComponent<PaintableComponent>().GetCurrentColor(PaintableComponent.PaintPartType.Roof));
            Play.Lines("click " + RebuildInStone);
            Assert.Null(GameObject.Find("House"));
            Assert.NotNull(Object.FindObjectsOfType<CatalogReferenceComponent>().FirstOrDefault(c => c.CatalogInfo == Content.StoneHouse));
            Assert.Equal(5, Services.InventoryManager.GetCount(InventoryItemType.STONE));

            Play.Output = new StringWriter();
            Play.Lines("left Cottage", "click " + Demolish, "screen", "click ACCEPT", "wait 1");
            Assert.Contains("Demolish this building?", Play.Output.ToString());
            Assert.Null(GameObject.Find("Cottage"));
            Assert.Equal(4, Object.FindObjectsOfType<CatalogReferenceComponent>().Count(c => c.CatalogInfo == Content.Wood));
        }

        [Fact(Skip = "citizens work once they have a mood (Life)")]
        public void J27_CitizensWorkOnTheRequestedUpgradeUntilItIsDone()
        {
            Game.Start(Level.SceneName, () => BuiltHouse("House", -5f));
            Heard upgraded = Heard.Listen(GlobalEventType.kObjectUpgraded);
            Play.Output = new StringWriter();
            Play.Lines("left House", "click " + AddPorch, "screen", "hours 4", "screen");

            UpgradeableComponent house = GameObject.Find("House").GetComponent<UpgradeableComponent>();
            Assert.True(house.HasUpgrade("Porch"));
            Assert.Equal(1, upgraded.Count);
            Assert.Equal(15, Services.InventoryManager.GetCount(InventoryItemType.WOOD));
            Assert.Contains("[image] health 67%", Play.Output.ToString());
            Assert.EndsWith("[image] health 100%", Play.Output.ToString().TrimEnd());
        }

        [Fact(Skip = "citizens work once they have a mood (Life)")]
        public void J28_CitizensRepairADamagedBuilding()
        {
            Game.Start(Level.SceneName, () => BuiltHouse("House", -5f));
            BuildingComponent house = GameObject.Find("House").GetComponent<BuildingComponent>();
            Play.Lines("hours 0.2", "left Leandra(2)", "right House");     // her one choice there: scratch its walls
            int lowest = house.GetHealthValue();
            for (int i = 0; i < 40 && (lowest == 100 || house.HasBeenDamaged()); i++)
            {
                Play.Lines("hours 0.1");
                lowest = Mathf.Min(lowest, house.GetHealthValue());
            }

            Assert.InRange(lowest, 1, 99);
            Assert.Equal(100, house.GetHealthValue());
        }

        [Fact]
        public void J29_TheHousesResidentsAreChosenAndItHousesTheTown()
        {
            Game.Start(Level.SceneName, () => BuiltHouse("House", -5f));
            Play.Output = new StringWriter();
            Play.Lines("left House", "click " + ChooseResidents, "click Content/ItemDialogRow(Clone)", "click Content/ItemDialogRow(Clone)[2]", "click ACCEPT", "screen");

            OwnableObjectComponent house = GameObject.Find("House").GetComponent<OwnableObjectComponent>();
            Assert.Equal(2, house.Owners.Count());
            Assert.All(Services.CharacterManager.GetAllCharacters(), c => Assert.Equal(house.gameObject, c.GetComponent<CharacterInstanceComponent>().GetOwnedItem(OwnableObjectComponent.OwnershipType.House)));
            Assert.Equal(5, Services.Town.GetPopulationLimit());
            Assert.Contains("Citizens 2 / 5", Play.Output.ToString());
        }

        // A house the level designer placed in the Meadow: built when the level loads.
        private static void BuiltHouse(string name, float z)
        {
            Transform buildings = Object.FindObjectsOfType<PersistableObjectParent>().First(p => p.ParentType == PersistableParentType.BUILDINGS).transform;
            GameObject house = Object.Instantiate(Content.House.CanonicalInstance, new Vector3(0f, 0f, z), Quaternion.identity, buildings);
            house.name = name;
            house.AddComponent<CatalogReferenceComponent>().CatalogInfo = Content.House;
            house.AddComponent<ObjectIdComponent>().ForceAssignNewStaticObjectId(z < -10f ? -1002 : -1001);
        }

        // Counts a global event as the game's listeners hear it.
        private class Heard : MonoBehaviour, IGlobalEventHandler
        {
            public int Count;

            public static Heard Listen(GlobalEventType eventType)
            {
                Heard heard = new GameObject("Listener").AddComponent<Heard>();
                Services.EventsManager.AddListener(eventType, heard.gameObject);
                return heard;
            }

            public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
            {
                Count++;
            }
        }
    }
}
