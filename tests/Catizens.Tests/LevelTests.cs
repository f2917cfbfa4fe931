// The start and the citizens' life (J01, J11, J12), through the game's own code on the host's level.
using System.Collections.Generic;
using Assets.Scripts.AutoTest;
using Assets.Scripts.AutoTest.Tests;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.StateMachine;
using Catizens.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Catizens.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor's reset runs before each one.
    /// The tests share the static Services and the host's running game, and the assembly-wide
    /// attribute above makes them run one at a time.
    /// </summary>
    public class LevelTests
    {
        public LevelTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void J01_BootsTheLevel()
        {
            Game.Start(Level.SceneName);
            // Half an in-game hour passes before the checks, so they see the level after startup
            // has settled rather than while it is still loading.
            Play.Lines("hours 0.5");

            Assert.False(Services.Persistence.IsLoading);
            Assert.Equal(DateTimeService.GameSpeed.Normal, Services.DateTime.CurrentGameSpeed);
            Assert.True(Services.AutonomyScheduler.Running);
            // GetAllCharacters returns an enumerable, and copying it into a List gives a Count.
            // The level must start with exactly two characters.
            Assert.Equal(2, new List<GameObject>(Services.CharacterManager.GetAllCharacters()).Count);
            Assert.Equal(StateType.IN_WORLD, Services.UI.CurrentStateType);
        }

        [Fact]
        public void J11_CitizensRunInteractionsOnTheirOwn()
        {
            Game.Start(Level.SceneName);
            // The listener is a component on its own GameObject because EventsManager registers
            // handlers by GameObject.
            SuccessListener listener = new GameObject("Listener").AddComponent<SuccessListener>();
            foreach (GameObject citizen in Services.CharacterManager.GetAllCharacters())
            {
                // There is one registration per character, keyed by that character's instance id,
                // so successes from every citizen present at startup go into the one list.
                // Characters spawned later are not listened to.
                Services.EventsManager.AddListener(GlobalEventType.kInteractionSuccess, listener.gameObject, citizen.GetInstanceID());
            }

            // Tommath, a Socialite, first chats with Leandra for about two hours; the walks to the bowl, chest, post or nap spot take one or two.
            Play.Lines("hours 6");

            // The test passes if at least one success in those six hours was a
            // LoopingMotiveRestore.
            Assert.Contains(listener.Succeeded, def => def is LoopingMotiveRestore);
        }

        [Fact]
        public void J12_AutonomyRestoresALoweredNeed()
        {
            // This stays null until a log line starting with "Test Solve Food" arrives. A later
            // matching line in the same frame would overwrite the earlier one.
            string verdict = null;
            Application.LogCallback hear = (text, stack, type) =>
            {
                if (text.StartsWith("Test Solve Food"))
                {
                    verdict = text;
                }
            };
            // The handler is subscribed before Game.Start so that lines logged while the level is
            // still starting are caught too.
            Application.logMessageReceived += hear;
            Game.Start(Level.SceneName, () =>
            {
                // The setup callback builds a three-level hierarchy: TestRunner, then the
                // SolvedMotiveTest "Solve Food" under it, then a CharacterSpawnPoint under that.
                // FOOD is the motive the test must see restored.
                GameObject runner = new GameObject("TestRunner", typeof(TestRunner));
                GameObject test = new GameObject("Solve Food", typeof(SolvedMotiveTest));
                test.transform.SetParent(runner.transform);
                test.GetComponent<SolvedMotiveTest>().MotiveToSolve = Motive.FOOD;
                GameObject character = new GameObject("Character1", typeof(CharacterSpawnPoint));
                character.transform.SetParent(test.transform);
                character.GetComponent<CharacterSpawnPoint>().DescriptionCatalog = Content.CatDescription;
                character.GetComponent<CharacterSpawnPoint>().PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.ChooseRandomValid;
            });
            // The loop runs at most 2400 frames of Game.FrameTime each. It stops on the first
            // frame after which a verdict has been heard.
            for (int i = 0; i < 2400 && verdict == null; i++)
            {
                UnityEngine.Headless.Player.Frame(Game.FrameTime);
            }
            // The lambda captures this test's local variable, so it is removed to keep later
            // tests' log lines from reaching it.
            Application.logMessageReceived -= hear;

            Assert.NotNull(verdict);
            // The verdict is passed as the failure message, so a failed run shows the logged line.
            Assert.True(verdict.Contains("completed successfully"), verdict);
        }

        [Fact]
        public void J12_ACitizenWhoseEnergyRunsOutCollapsesAndMindsSleepingOnTheGround()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 0.2");
            GameObject leandra = Seen.Citizen("Leandra");
            InteractionQueueComponent queue = leandra.GetComponent<InteractionQueueComponent>();
            MotiveIntensityPair energy = leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.ENERGY);

            // Kept up until her last bit of energy runs out on its own.
            energy.SetValue(0.5f);
            // Energy is polled in steps of 0.05 hours, at most 20 times, which is one in-game
            // hour. If nothing is running, the ?. gives null and the is check is false.
            bool collapsed = false;
            for (int i = 0; i < 20 && !collapsed; i++)
            {
                Play.Lines("hours 0.05");
                collapsed = queue.RunningInteraction?.Definition is CollapseFromExhaustion;
            }
            Assert.True(collapsed);
            // Once she has collapsed, the interaction cannot be cancelled.
            Assert.False(queue.RunningInteraction.IsCancellable);

            // She sleeps where she fell for an hour, and the Domestic cat minds not having slept in a bed.
            Play.Lines("hours 1.1");
            // After another 1.1 hours the collapse must have ended, some energy must be back, and
            // the Domestic trait's buff for not sleeping in a bed must be present.
            Assert.False(queue.RunningInteraction?.Definition is CollapseFromExhaustion);
            Assert.True(energy.Value > 0f);
            Assert.True(leandra.GetComponent<BuffComponent>().HasBuff(GlobalTraitTuning.sInstance.Buff_Domestic_SleptNotInBed));
        }

        /// <summary>
        /// The listener records the Definition of each successful interaction in the order the
        /// events arrive. It casts eventData to InteractionEventData unchecked, so it may only be
        /// registered for events that carry that type, as kInteractionSuccess does above.
        /// </summary>
        private class SuccessListener : MonoBehaviour, IGlobalEventHandler
        {
            public readonly List<object> Succeeded = new List<object>();

            public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
            {
                Succeeded.Add(((InteractionEventData)eventData).InteractionData.Definition);
            }
        }
    }
}
