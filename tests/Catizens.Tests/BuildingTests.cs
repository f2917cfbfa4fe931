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
using static Catizens.Tests.Seen;

namespace Catizens.Tests
{
    /// <summary>
    /// Each test starts the host's level from Fresh.Player's state and drives it with Play.Lines
    /// input, as a player would. It then checks the town's services and the placed objects. The row
    /// and button paths are as the host's `screen` lists them: a bracketed number picks a later
    /// sibling of the same name, and the unbracketed path picks the first. For example, the bridge
    /// is the second infrastructure row and the flower pot is the third decoration row.
    /// </summary>
    public class BuildingTests
    {
        /// <summary>
        /// The first row of the buildings list; J24 and J29 place it at (2, -3), the site
        /// BuiltHouse also uses.
        /// </summary>
        private const string HouseRow = "BuildingList/Rows/BuildItemRow(Clone)";
        /// <summary>
        /// The first infrastructure row; the second row of the same list is the bridge.
        /// </summary>
        private const string RoadRow = "InfrastructureList/Rows/BuildItemRow(Clone)";
        private const string BridgeRow = "InfrastructureList/Rows/BuildItemRow(Clone)[2]";
        // The decorations list: the Domestic Leandra's hay pile, the Socialite Tommath's nap spot (locked), the villagers' flower pot.
        private const string FlowerPotRow = "DecorationList/Rows/BuildItemRow(Clone)[3]";
        // The house's abilities on the ability bar of the selected object, in their order.
        private const string ChooseResidents = "ObjectDetails/Abilities/AbilityButton(Clone)";
        private const string AddPorch = "ObjectDetails/Abilities/AbilityButton(Clone)[2]";
        private const string PaintRoof = "ObjectDetails/Abilities/AbilityButton(Clone)[3]";
        private const string RebuildInStone = "ObjectDetails/Abilities/AbilityButton(Clone)[4]";
        private const string Demolish = "ObjectDetails/Abilities/AbilityButton(Clone)[5]";
        /// <summary>
        /// The sixth ability; J25 presses it once the house is complete.
        /// </summary>
        private const string WallsUpDown = "ObjectDetails/Abilities/AbilityButton(Clone)[6]";

        /// <summary>
        /// xUnit makes a new instance for each test, so Fresh.Player runs before every test and no
        /// test sees what another one left behind.
        /// </summary>
        public BuildingTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void J24_PlacesWhatThePanelOffersAndRefusesWhatItCannot()
        {
            Game.Start(Level.SceneName);
            // Registered before any input, so every placement below is counted: house, bridge,
            // flower pot and road make four, and the blocked or refused tries add none.
            Heard placed = Heard.Listen(GlobalEventType.kObjectPlaced);
            int wood = Count(InventoryItemType.WOOD), stone = Count(InventoryItemType.STONE), gold = Count(InventoryItemType.GOLD);
            float popularity = Services.Town.Popularity;

            // The first left click at (7, -4) is refused, as the trailing note says. The second,
            // at (2, -3), places the house site that the flower pot later tries to cover.
            Play.Lines("click Build", "click " + HouseRow, "click BuildButton", "left 7 -4", "left 2 -3");  // over the chest: blocked
            // A left with two points drags from the first to the second: (2, 9) to (10, 9) gives
            // the bridge length 10 - 2 = 8, checked below.
            Play.Lines("click " + BridgeRow, "click BuildButton", "left 2 9 10 9");
            // Output goes to a StringWriter from here on, so the `screen` dump that follows can be
            // searched for the house row shown disabled.
            Play.Output = new StringWriter();
            Play.Lines("screen", "click " + HouseRow, "click BuildButton", "left 2 -3");  // not enough wood left for a second house
            Play.Lines("click " + FlowerPotRow, "click BuildButton", "left 2 -3");         // on the house site: blocked
            // The flower pot row is still selected, so the Build button places another pot try,
            // this time at free ground (3, 0). It lands at world (3, 0, 0).
            Play.Lines("click BuildButton", "left 3 0");
            // As with the bridge, (0, 4) to (4, 4) gives the road length 4 - 0 = 4.
            Play.Lines("click " + RoadRow, "click BuildButton", "left 0 4 4 4");

            // Placed excludes the placement preview, so exactly one house must exist. It is still
            // a site that can be constructed and is not finished, because only citizens complete
            // it (J25).
            BuildingComponent house = Assert.Single(Placed(Content.House)).GetComponent<BuildingComponent>();
            Assert.True(house.CanBeConstructed && !house.IsConstructionComplete());
            // Exactly two wood costs are taken, 10 and 6; the second house, refused for want of
            // wood, takes none.
            Assert.Equal(wood - 10 - 6, Count(InventoryItemType.WOOD));
            Assert.Equal(gold - 5, Count(InventoryItemType.GOLD));
            Assert.Equal(new Vector3(3f, 0f, 0f), Assert.Single(Placed(Content.FlowerPot)).transform.position);
            Assert.Equal(4f, Assert.Single(Placed(Content.DirtRoad)).GetComponent<RoadComponent>().GetLength());
            Assert.Equal(stone - 2, Count(InventoryItemType.STONE));
            Assert.Equal(8f, Assert.Single(Placed(Content.Bridge)).GetComponent<BridgeComponent>().GetLength());
            Assert.Contains("[button (disabled)] House", Play.Output.ToString());
            Assert.Equal(4, placed.Count);
            Assert.Equal(popularity + 3 + 1, Services.Town.Popularity);
        }

        [Fact]
        public void J25_CitizensBuildTheSiteUntilItIsComplete()
        {
            Game.Start(Level.SceneName);
            // Closing the panel before six game hours pass leaves the citizens free to work on the
            // site.
            Play.Lines("click Build", "click " + HouseRow, "click BuildButton", "left 2 -3", "click Close", "hours 6");
            Play.Output = new StringWriter();
            // The house is selected by its object name, and its details are dumped so that its
            // health and the town's population line can be checked.
            Play.Lines("left House(Clone)", "screen");

            BuildingComponent house = Assert.Single(Placed(Content.House)).GetComponent<BuildingComponent>();
            Assert.True(house.IsConstructionComplete());
            Assert.Contains(house.GetObjectId(), Services.Town.GetPlacedObjects(Content.House.AssetPath));
            // Found among the house's children only once construction is complete.
            Assert.NotNull(house.GetComponentInChildren<Assets.Scripts.Components.Inventory.PopulationModifierComponent>());
            Assert.Contains("[image] health 100%", Play.Output.ToString());
            Assert.Contains("Citizens 2 / 5", Play.Output.ToString());

            // The house's Walls Up/Down lowers or raises the town's walls.
            bool wallsUp = Services.UI.IsWallsUp;
            // Compared with the value read just before the click, so this holds whichever way the
            // walls started.
            Play.Lines("click " + WallsUpDown);
            Assert.NotEqual(wallsUp, Services.UI.IsWallsUp);
        }

        [Fact]
        public void J26_MovesSellsPaintsReplacesAndDemolishes()
        {
            // The callback places two finished houses before play begins. Both use the House
            // catalog, so only their names, House and Cottage, tell them apart.
            Game.Start(Level.SceneName, () => { BuiltHouse("House", 2f, -3f); BuiltHouse("Cottage", 2f, 9f); });    // both in the cats' sight
            int gold = Count(InventoryItemType.GOLD), stone = Count(InventoryItemType.STONE);
            Play.Lines("click Build", "click " + FlowerPotRow, "click BuildButton", "left 3 0");
            // In move mode a left click picks the pot up and the next left drops it. Input (x, z)
            // maps to world (x, 0, z), so "left 0 1" gives (0, 0, 1).
            Play.Lines("click MoveDecoration", "left FlowerPot(Clone)", "left 0 1");
            Assert.Equal(new Vector3(0f, 0f, 1f), Assert.Single(Placed(Content.FlowerPot)).transform.position);
            // A right click in move mode sells the pot once ACCEPT confirms it. Placing took 5
            // gold and selling gives 2 back, so the total is gold - 5 + 2.
            Play.Lines("click MoveDecoration", "right FlowerPot(Clone)", "click ACCEPT", "click Cancel", "click Close");
            Assert.Empty(Placed(Content.FlowerPot));
            Assert.Equal(gold - 5 + 2, Count(InventoryItemType.GOLD));

            // The second row of the paint dialog is the colour that reads back as Blue.
            Play.Lines("left House", "click " + PaintRoof, "click Content/ItemDialogRow(Clone)[2]", "click ACCEPT");
            Assert.Equal("Blue", GameObject.Find("House").GetComponent<PaintableComponent>().GetCurrentColor(PaintableComponent.PaintPartType.Roof));
            // Rebuilding replaces the object. No object named House remains, one StoneHouse is
            // placed, and 5 stone is spent.
            Play.Lines("click " + RebuildInStone);
            Assert.Null(GameObject.Find("House"));
            Assert.Single(Placed(Content.StoneHouse));
            Assert.Equal(stone - 5, Count(InventoryItemType.STONE));

            Play.Output = new StringWriter();
            // The screen is dumped before ACCEPT, so the confirmation prompt is in the output. One
            // second of waiting lets the demolition finish before the checks.
            Play.Lines("left Cottage", "click " + Demolish, "screen", "click ACCEPT", "wait 1");
            Assert.Contains("Demolish this building?", Play.Output.ToString());
            Assert.Null(GameObject.Find("Cottage"));
            // The demolished Cottage leaves four Wood objects behind.
            Assert.Equal(4, Placed(Content.Wood).Length);
        }

        [Fact]
        public void J27_CitizensWorkOnTheRequestedUpgradeUntilItIsDone()
        {
            Game.Start(Level.SceneName, () => BuiltHouse("House", 2f, -3f));
            Heard upgraded = Heard.Listen(GlobalEventType.kObjectUpgraded);
            int wood = Count(InventoryItemType.WOOD);
            Play.Output = new StringWriter();
            // The first dump, taken right after the porch is ordered, shows the house at 67%
            // health. The last dump, after seven hours of work, must end with the house back at
            // 100%.
            Play.Lines("left House", "click " + AddPorch, "screen", "hours 7", "screen");

            UpgradeableComponent house = GameObject.Find("House").GetComponent<UpgradeableComponent>();
            Assert.True(house.HasUpgrade("Porch"));
            // Exactly one upgrade event is raised for the porch, and the wood cost of 5 is taken
            // once.
            Assert.Equal(1, upgraded.Count);
            Assert.Equal(wood - 5, Count(InventoryItemType.WOOD));
            Assert.Contains("[image] health 67%", Play.Output.ToString());
            Assert.EndsWith("[image] health 100%", Play.Output.ToString().TrimEnd());
        }

        [Fact]
        public void J28_CitizensRepairADamagedBuilding()
        {
            Game.Start(Level.SceneName, () => BuiltHouse("House", 2f, -3f));
            BuildingComponent house = GameObject.Find("House").GetComponent<BuildingComponent>();
            Play.Lines("hours 0.2", "left Leandra(2)", "right House");     // her one choice there: scratch its walls
            int lowest = house.GetHealthValue();
            // Steps 0.1 hour at a time, for at most 80 steps (8 game hours). It runs while no
            // damage has been seen yet, or while the house is still damaged, so it stops once the
            // house has been hurt and then repaired.
            for (int i = 0; i < 80 && (lowest == 100 || house.HasBeenDamaged()); i++)
            {
                Play.Lines("hours 0.1");
                lowest = Mathf.Min(lowest, house.GetHealthValue());
            }

            // A lowest value between 1 and 99 shows the walls were scratched but the house was not
            // destroyed; full health afterwards shows the repair.
            Assert.InRange(lowest, 1, 99);
            Assert.Equal(100, house.GetHealthValue());
        }

        [Fact]
        public void J29_TheHousesResidentsAreChosenAndItHousesTheTown()
        {
            Game.Start(Level.SceneName, () => BuiltHouse("House", 2f, -3f));
            Play.Output = new StringWriter();
            // The first two citizen rows are chosen as residents, so both citizens on the level
            // should own this house.
            Play.Lines("left House", "click " + ChooseResidents, "click Content/CitizenRow(Clone)", "click Content/CitizenRow(Clone)[2]", "click ACCEPT", "screen");

            OwnableObjectComponent house = GameObject.Find("House").GetComponent<OwnableObjectComponent>();
            Assert.Equal(2, house.Owners.Count());
            // Every character, not only the two chosen, must name this house as its home.
            Assert.All(Services.CharacterManager.GetAllCharacters(), c => Assert.Equal(house.gameObject, c.GetComponent<CharacterInstanceComponent>().GetOwnedItem(OwnableObjectComponent.OwnershipType.House)));
            Assert.Equal(5, Services.Town.GetPopulationLimit());
            Assert.Contains("Citizens 2 / 5", Play.Output.ToString());

            // Walls down (V), the pointer reaches the bed inside: a resident is sent to sleep in it.
            Play.Lines("key V", "left Leandra(2)", "right Bed(Clone)");
            Assert.Contains(Citizen("Leandra").GetComponent<InteractionQueueComponent>().GetInteractionsInQueue(), i => i.GetLocalizedName() == "Sleep In Bed");
        }

        // Pip, the meadow house's resident, goes on to the Riverbank; back on the meadow the player adds Leandra, and Pip's locked row
        // keeps her home.
        [Fact]
        public void J29_AResidentAwayOnAnotherLevelKeepsHerHome()
        {
            SavesTests.StartCampaignMeadow();
            // Builds and completes a house at (2, -3), makes the third citizen row its resident,
            // and sends a citizen away from the Meadow. The next input lines play the Riverbank
            // and come back; the existing note above says which citizen goes where.
            Play.Lines("left 12 14",
                "click Build", "click " + HouseRow, "click BuildButton", "left 2 -3", "click Close", "key F3", "hours 7.5",
                "left 2 -3", "click " + ChooseResidents, "click Content/CitizenRow(Clone)[3]", "click ACCEPT",
                "click CitizenCard(Clone)[2]", "right -12 -14", "hours 1.5", "wait 10", "click ConfirmDialog(Clone)/ACCEPT", "wait 2");
            Play.Lines("click Riverbank", "click CitizenRow(Clone)", "click CitizenRow(Clone)[2]", "click Start", "wait 2", "left 4 4", "wait 1",
                "click CitizenCard(Clone)", "right -12 -14", "hours 1.5", "wait 10", "click ConfirmDialog(Clone)/ACCEPT", "wait 2",
                "click Meadow", "click CitizenRow(Clone)[3]", "click Start", "wait 3");

            // Only the second row of the resident dialog is chosen. The check that follows expects
            // both names, so accepting adds Leandra and keeps the resident who was away.
            Play.Lines("left 2 -3", "click " + ChooseResidents, "click SelectCharacterDialog(Clone)/Content/CitizenRow(Clone)[2]", "click SelectCharacterDialog(Clone)/ACCEPT");
            // Single fails unless exactly one object on the level is owned as a house.
            OwnableObjectComponent house = Object.FindObjectsOfType<OwnableObjectComponent>().Single(o => o.Ownership == OwnableObjectComponent.OwnershipType.House);
            // Ids are turned into full names and sorted, so the comparison does not depend on the
            // order of Owners.
            string[] residents = house.Owners.Select(id => GlobalGameData.Instance.CharactersData.GetCharacterDescription(id).FullName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "Leandra", "Pip" }, residents);
        }

        private static int Count(InventoryItemType item)
        {
            return Services.InventoryManager.GetCount(item);
        }

        // The objects of a catalog in the town (not the see-through copy that follows the mouse while placing).
        private static GameObject[] Placed(CatalogInfo catalog)
        {
            // A placed object is one whose catalog reference is the given catalog and which has no
            // NotPersistedComponent.
            return Object.FindObjectsOfType<CatalogReferenceComponent>().Where(c => c.CatalogInfo == catalog && c.GetComponent<NotPersistedComponent>() == null)
                .Select(c => c.gameObject).ToArray();
        }

        // A house the level designer placed in the Meadow: built when the level loads.
        internal static void BuiltHouse(string name, float x, float z)
        {
            // First throws if the level has no parent of type BUILDINGS; the house goes under that
            // parent like the level's other buildings.
            Transform buildings = Object.FindObjectsOfType<PersistableObjectParent>().First(p => p.ParentType == PersistableParentType.BUILDINGS).transform;
            // Whatever the name, the House catalog's canonical instance is used, so
            // Placed(Content.House) finds every house made here.
            GameObject house = Object.Instantiate(Content.House.CanonicalInstance, new Vector3(x, 0f, z), Quaternion.identity, buildings);
            house.name = name;
            // Without this reference, Placed would not find the house.
            house.AddComponent<CatalogReferenceComponent>().CatalogInfo = Content.House;
            // The fixed id depends only on whether the name is House, so J26's House and Cottage
            // get different ids.
            house.AddComponent<ObjectIdComponent>().ForceAssignNewStaticObjectId(name == "House" ? -1001 : -1002);
        }

        // Counts a global event as the game's listeners hear it.
        private class Heard : MonoBehaviour, IGlobalEventHandler
        {
            /// <summary>
            /// How many events of the registered type have arrived since Listen.
            /// </summary>
            public int Count;

            public static Heard Listen(GlobalEventType eventType)
            {
                Heard heard = new GameObject("Listener").AddComponent<Heard>();
                // The listener is registered by its GameObject and is never removed here, so it
                // keeps counting until the scene ends.
                Services.EventsManager.AddListener(eventType, heard.gameObject);
                return heard;
            }

            public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
            {
                // Neither the event type nor its data is looked at: each event delivered adds one.
                Count++;
            }
        }
    }
}
