using System;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Combat
{
    /// <summary>
    /// Spawns undead at a graveyard using weighted random scenario choice. Attempts are gated on a
    /// minimum day count, and each scenario test checks for a route from a start point to player
    /// town points.
    /// </summary>
    public class UndeadGraveyardScheduler : LevelEventScheduler
    {
        public int DaysBeforeFirstScenario;
        /// <summary>
        /// Defaults to 1.0, giving the random choice a baseline weight for doing nothing.
        /// </summary>
        public float WeightDoNothing = 1.0f;

        [Header( "Test for connection to player town" )]
        [Tooltip( "If there is a connection, we will try to spawn undead to go to player town" )]
        public Transform[] PlayerTownPathPoints;
        public Transform RouteCheckStartPoint;

        //=========================================================
        //=========================================================
        protected override ScenarioDefinition ChooseNextScenario( ScenarioTestData testData )
        {
            return GetRandomScenario( testData, ScenarioWeights, WeightDoNothing );
        }

        //=========================================================
        //=========================================================
        protected override ScenarioTestData GetScenarioTestData()
        {
            // Unlike LevelAttackScheduler there is no cache, so new test data with town points is
            // built on every call.
            ScenarioTestData testData = base.GetScenarioTestData();
            testData.SetPlayerTownTestPoints( RouteCheckStartPoint.position, PlayerTownPathPoints );
            return testData;
        }

        //=========================================================
        //=========================================================
        protected override bool TrySpawnScenario()
        {
            // Until the given day is reached, every attempt fails before the base scheduler is
            // consulted.
            if ( DaysBeforeFirstScenario > Services.DateTime.Days )
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Current days less than days before first scenario", true);
                return false;
            }
            return base.TrySpawnScenario();
        }
    }
}
