// Building the town (J24-J29), played through the build panel, the placers and the placed objects' abilities on the host's level.
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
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

        [Fact]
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
