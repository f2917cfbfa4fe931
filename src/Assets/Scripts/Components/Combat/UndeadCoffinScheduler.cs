/*
 * Spawns undead at a coffin through the base scheduler's weighted random choice. An attempt is
 * refused while anything previously spawned is still tracked, and each spawned member is made an
 * owner of the ownable object found under this scheduler.
 */
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Combat
{
    public class UndeadCoffinScheduler : LevelEventScheduler
    {
        /// <summary>
        /// With the default of zero, the random choice is given no weight for doing nothing.
        /// </summary>
        public float WeightDoNothing = 0;

        protected override ScenarioDefinition ChooseNextScenario( ScenarioTestData testData )
        {
            return GetRandomScenario( testData, ScenarioWeights, WeightDoNothing );
        }

        //=========================================================
        //=========================================================
        protected override bool TrySpawnScenario()
        {
            // Blocks a new spawn while the base scheduler still tracks spawned members.
            if ( mCurrentlySpawned != null && mCurrentlySpawned.Count > 0 )
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Coffin Already has someone spawned", true);
                return false;
            }
            return base.TrySpawnScenario();
        }

        //=========================================================
        //=========================================================
        protected override GameObject SpawnMember( BaseSpawnPoint spawner, Vector3 spawnLocation )
        {
            GameObject result = base.SpawnMember( spawner, spawnLocation );

            // Mark the undead as owner of the coffins
            OwnableObjectComponent ownable = GetComponentInChildren<OwnableObjectComponent>();
            ownable.AddOwner( result );

            return result;
        }
    }
}
