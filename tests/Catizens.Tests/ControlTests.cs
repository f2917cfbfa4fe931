// The player's controls (J20-J23) through the host's Meadow: selecting and grouping citizens, ordering them, their abilities, the town's
// directive, name and messages.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using Catizens.Host;
using UnityEngine;
using Xunit;
using static Catizens.Tests.Seen;

namespace Catizens.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor's Fresh.Player call gives
    /// each test an empty data folder and cleared PlayerPrefs before it starts the Meadow level
    /// with Game.Start(Level.SceneName).
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Paths of the ability bar's buttons: going by the other paths here, the bare path picks
        /// the first button and a bracketed number picks a later one. For a selected citizen these
        /// are Fire Up, Dash and Look Around, and for other selections the same slot can be a
        /// different ability.
        /// </summary>
        private const string kLookAround = "Abilities/AbilityButton(Clone)[3]";
        private const string kDash = "Abilities/AbilityButton(Clone)[2]";
        private const string kFireUp = "Abilities/AbilityButton(Clone)";

        public ControlTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void J20_SelectsCitizensAndSelectionGroups()
        {
            Game.Start(Level.SceneName);
            // Shift adds Tommath to the selection instead of replacing it, and Ctrl+Alpha1 stores
            // the two selected citizens as group 1. That is why both the selection count and the
            // size of group 1 are 2.
            Play.Lines("hours 0.2", "left Leandra(2)", "left Shift+Tommath(3)", "key Ctrl+Alpha1");
            Assert.Equal(2, Services.CharacterManager.GetNumCharactersSelected());
            Assert.Equal(2, Services.CharacterManager.GetGroupSize(1));

            // A left click without Shift replaces the selection, while group 1 keeps both
            // citizens.
            Play.Lines("left Leandra(2)");
            Assert.Equal(new[] { "Leandra" }, Selected());

            // Alpha1 without Ctrl recalls group 1. The order of the selection list is not fixed,
            // so the names are sorted before they are compared.
            string screen = Screen("key Alpha1", "screen");
            Assert.Equal(new[] { "Leandra", "Tommath" }, Selected().OrderBy(n => n));
            Assert.Contains("UICanvas/Groups/Group1  [button] 2", screen);
            Assert.Contains("GroupDetails/Abilities", screen);

            // A click on a citizen's card selects that citizen alone.
            Play.Lines("click CitizensList/Cards/CitizenCard(Clone)");
            Assert.Equal(new[] { "Tommath" }, Selected());
        }

        [Fact]
        public void J21_OrdersACitizenThroughTheMenuAndTheGround()
        {
            Game.Start(Level.SceneName);
            // A right click with nothing selected gives no order, only the hint.
            Assert.Contains("[text] Select a citizen first", Screen("hours 0.2", "right FoodBowl", "screen"));

            // The bowl offers a single interaction, so the right click queues it at once without a
            // menu, at the priority of a player's order.
            Play.Lines("left Leandra(2)", "right FoodBowl", "wait 1");
            Interaction single = Citizen("Leandra").GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction;
            Assert.Equal("Eat From Bowl", single.GetLocalizedName());
            Assert.Equal(Interaction.InteractionPriority.USER_DIRECTED, single.Priority);

            // The toy offers two interactions, so a menu opens instead, and each item's path ends
            // in its index.
            string menu = Screen("right Toy", "screen");
            Assert.Contains("InteractionMenu(Clone)/Item0  [button] Bat At Toy", menu);
            Assert.Contains("InteractionMenu(Clone)/Item1  [button] Nap", menu);
            // A pick made a while after the menu opened is still taken.
            Play.Lines("wait 1", "click Item0", "wait 1");
            Interaction ordered = Citizen("Leandra").GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction;
            Assert.Equal("Bat At Toy", ordered.GetLocalizedName());
            Assert.Equal(Interaction.InteractionPriority.USER_DIRECTED, ordered.Priority);

            // A right click on bare ground takes x then z and orders Go Here to (-7, -2).
            Play.Lines("right -7 -2", "wait 1");
            Assert.Equal("Go Here", Citizen("Leandra").GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction.GetLocalizedName());
            // The loop keeps the smallest distance seen over 20 steps of 0.05 hours, which is one
            // game hour in all. A citizen that reaches the spot and then moves on still passes.
            float closest = float.MaxValue;
            for (int i = 0; i < 20; i++)
            {
                Play.Lines("hours 0.05");
                closest = Mathf.Min(closest, Vector3.Distance(Citizen("Leandra").transform.position, new Vector3(-7f, 0f, -2f)));
            }
            Assert.True(closest < 1f, "came within " + closest);

            // The queued order's cancel button on the citizen's details takes it off the queue.
            Play.Lines("right 10 10", "wait 0.2", "click Queue/QueuedInteraction(Clone)/Cancel", "wait 1");
            // After the cancel the queue may be empty, hence the null-conditional.
            Assert.NotEqual("Go Here", Citizen("Leandra").GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction?.GetLocalizedName());
        }

        [Fact]
        public void J22_UsesAbilitiesFromTheAbilityBar()
        {
            Game.Start(Level.SceneName);
            GameObject leandra = Citizen("Leandra");
            // Half a second after use the button is disabled, and the cooldown is kept per citizen
            // under the ability's asset path.
            string screen = Screen("hours 0.2", "left Leandra(2)", "click " + kLookAround, "wait 0.5", "screen");
            Assert.Contains("[button (disabled)] Look Around", screen);
            Assert.True(CooldownTrackerComponent.GetCooldownRemainingTicks(leandra, "Tuning/Abilities/LookAround") > 0);
            Assert.Equal("Look Around", leandra.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction.GetLocalizedName());

            // Dash needs a target, so the UI waits in target select until the ground click and
            // then returns to the world state.
            Play.Lines("click " + kDash);
            Assert.Equal(StateType.IN_TARGET_SELECT, Services.UI.CurrentStateType);
            Play.Lines("left -10 -10", "wait 1");
            Assert.Equal(StateType.IN_WORLD, Services.UI.CurrentStateType);
            Assert.Equal("Dash", leandra.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction.GetLocalizedName());

            Play.Lines("click " + kFireUp, "wait 1");
            Assert.Contains(leandra.GetComponent<BuffComponent>().Buffs, b => b.Definition.name == "Fired Up");

            // By 2.1 game hours later the Look Around cooldown has run out and the button is no
            // longer disabled.
            Play.Lines("hours 2.1");
            Assert.DoesNotContain("(disabled)] Look Around", Screen("screen"));
        }

        [Fact]
        public void J23_TownDirectiveNameAndMessages()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 0.2", "click TownDirectives/Current", "click Choices/Relax");
            Assert.Equal(TownManager.WorkDirective.Relax, Services.Town.CurrentWorkDirective);
            // Three town reports an hour apart are joined, and at least one of them must show a
            // citizen on Bat At Toy under Relax.
            Assert.Contains("Bat At Toy", Screen("hours 1", "town", "hours 1", "town", "hours 1", "town"));

            // With the town sign selected, the first ability button opens the name dialog. A
            // second click after Accept shows the input holding the new name, and Cancel then
            // closes it.
            Assert.Contains("[input] \"Catford\"", Screen("left TownSign", "click " + kFireUp, "click Input", "type Catford", "click Accept",
                "click " + kFireUp, "screen", "click Cancel"));
            Assert.Equal("Catford", Services.Town.PlayerAssignedName);

            Assert.Contains("TownMessage(Clone)/Text  [text] Leandra is fired up!", Screen("left Leandra(2)", "click " + kFireUp, "wait 1", "screen"));
            // The count falls to zero, so the Fire Up message was the only one.
            Play.Lines("click TownMessage(Clone)/Dismiss");
            Assert.Equal(0, Services.Town.GetMessageCount());
        }

        [Fact]
        public void J23_UnderTakeShelterTheCitizensGoIntoAHouse()
        {
            // The setup callback runs inside Game.Start and adds a house at x 2, z -3 before any
            // time passes.
            Game.Start(Level.SceneName, () => BuildingTests.BuiltHouse("House", 2f, -3f));
            Play.Lines("hours 0.2", "click TownDirectives/Current", "click Choices/TakeShelter");

            // A citizen counts as inside only once it has been seen running GoInside and later
            // stands on Indoor navmesh, so a citizen already indoors for another reason is not
            // counted. The loop checks at most 40 steps of 0.1 hours, four game hours, and stops
            // once two are inside.
            HashSet<string> wentInside = new HashSet<string>();
            HashSet<string> inside = new HashSet<string>();
            for (int i = 0; i < 40 && inside.Count < 2; i++)
            {
                Play.Lines("hours 0.1");
                foreach (GameObject citizen in Services.CharacterManager.GetAllCharacters())
                {
                    if (citizen.GetComponent<InteractionQueueComponent>().RunningInteraction?.Definition is GoInside)
                    {
                        wentInside.Add(citizen.name);
                    }
                    if (wentInside.Contains(citizen.name) && TerrainService.GetNavMeshAreaTypeAtPos(citizen.transform.position) == Utils.NavMeshAreas.Indoor)
                    {
                        inside.Add(citizen.name);
                    }
                }
            }
            Assert.Equal(2, inside.Count);
        }

        /// <summary>
        /// Citizen object names carry a "(n)" suffix, so "Leandra(2)" becomes "Leandra".
        /// </summary>
        private static string[] Selected()
        {
            return Services.CharacterManager.GetSelectedCharactersList().Select(c => c.name.Substring(0, c.name.IndexOf('('))).ToArray();
        }
    }
}
