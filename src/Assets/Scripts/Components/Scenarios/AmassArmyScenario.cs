/*
 * Scenario asset that is offered only when the scheduler's NumSpawned count lies within
 * MinArmySize and MaxArmySize, after which the base availability checks decide.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Scenarios
{

  [CreateAssetMenu(fileName = "AmassScenario", menuName = "Catadel/Scenario/Amass Army", order = 1)]
  public class AmassArmyScenario : ScenarioDefinition
  {
    public int MinArmySize = 0;
    public int MaxArmySize = 6;

    ////////////////////////////////////////////////////////////
    ////  ScenarioDefinition
    public override bool IsAvailable(ScenarioTestData testData)
    {
      int numToBeSpawned = testData.Scheduler.NumSpawned;
      // Both bounds are inclusive: with the defaults 0 and 6, a count of 6 passes and 7 fails.
      if(numToBeSpawned > MaxArmySize || numToBeSpawned < MinArmySize)
      {
        return false;
      }
      return base.IsAvailable(testData);
    }
  }
}
