/*
 * Records which scheduler a character's scenario belongs to by storing that scheduler's
 * GameObject, and re-fetches the IScenarioScheduler component on each read, returning null when
 * none is set.
 */
using static Assets.Scripts.Service.ScenarioManager;
using UnityEngine;

namespace Assets.Scripts.Components.Scenarios {
  [DisallowMultipleComponent]
  public class ScenarioMemberComponent : MonoBehaviour {
    GameObject mScenarioSchedulerObject;

    public IScenarioScheduler ScenarioScheduler {
      get => mScenarioSchedulerObject == null ? null : mScenarioSchedulerObject.GetComponent<IScenarioScheduler>();
    }

    public void SetParticipant(IScenarioScheduler scheduler) {
      mScenarioSchedulerObject = scheduler != null ? scheduler.gameObject : null;
    }
  }
}
