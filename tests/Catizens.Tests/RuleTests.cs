// Rules the citizens' jobs rest on: an interaction's failure reaches its queue, and saved asset paths find their assets.
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine;
using Xunit;

namespace Catizens.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a fresh player.
        /// </summary>
        public RuleTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void AnInteractionThatThrowsExitsWithTheExceptionAndTheQueueGoesOn()
        {
            Game.Start(Level.SceneName);
            List<string> errors = new List<string>();
            // Only Error-level messages are collected, so the assertion below needs the thrown
            // exception's message to be logged at that level.
            Application.LogCallback hear = (text, stack, type) =>
            {
                if (type == LogType.Error)
                {
                    errors.Add(text);
                }
            };
            Application.logMessageReceived += hear;
            GameObject citizen = new List<GameObject>(Services.CharacterManager.GetAllCharacters())[0];
            Faulty faulty = ScriptableObject.CreateInstance<Faulty>();
            // The citizen is both actor and target, which is enough because the interaction never
            // acts on anything.
            Interaction interaction = faulty.CreateAndSetupInstance(new InteractionData(citizen, citizen, Interaction.InteractionPriority.USER_DIRECTED));
            citizen.GetComponent<InteractionQueueComponent>().Add(interaction, true);

            // One game hour is far more than the few steps the interaction needs to reach its
            // throw.
            Level.RunGameHours(1f);
            // The listener is removed before the asserts, so a failing assert cannot leave it
            // attached for later tests.
            Application.logMessageReceived -= hear;

            Assert.Equal(Interaction.InteractionState.EXITED, interaction.State);
            // ExitReasons is a bit set, so the test checks only that the exception bit is set,
            // whatever other reasons are present.
            Assert.True((interaction.ExitReasons & Interaction.ExitReason.EXCEPTION_THROWN) != 0);
            Assert.Contains(errors, e => e.Contains("broken on purpose"));
            // The queue has moved past the failed interaction instead of staying on it.
            Assert.NotSame(interaction, citizen.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction);
        }

        [Fact]
        public void ASavedAssetPathFindsTheSameAsset()
        {
            Game.Start(Level.SceneName);

            Assert.Same(Content.FoodBowl, CatalogService.GetCatalogFromPath("Assets/Resources/Tuning/Catalog/FoodBowl.asset"));
            // The asset path stored on the catalog must resolve to the same object as the literal
            // full path.
            Assert.Same(Content.FoodBowl, CatalogService.GetCatalogFromPath(Content.FoodBowl.AssetPath));
            // An unknown path gives null rather than an exception.
            Assert.Null(CatalogService.GetCatalogFromPath("Tuning/Catalog/NoSuchThing"));
        }

        private class Faulty : InteractionAssetDefinition
        {
            protected override Interaction CreateInteractionInstance()
            {
                return new FaultyInteraction();
            }

            /// <summary>
            /// Always passing, so nothing stands between the definition and the queue.
            /// </summary>
            public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
            {
                return true;
            }

            // Fails inside a nested routine, a step after it starts.
            private class FaultyInteraction : Interaction
            {
                public override IEnumerator Run()
                {
                    yield return null;
                    yield return Fail();
                }

                private IEnumerator Fail()
                {
                    yield return null;
                    throw new InvalidOperationException("broken on purpose");
                }
            }
        }
    }
}
