/*
 * Abstract base for scenario components: subclasses must end immediately and try a static start,
 * and talking to members is off by default.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Scenarios {
  public abstract class ScenarioController : MonoBehaviour {
    public float StartHour = 9.0f;

    public abstract void EndScenarioImmediately();

    public abstract bool TryStartStatic(out GameObject go);

    public virtual bool CanTalkToMember(GameObject member) => false;

    public virtual void OnTalkToMember(GameObject member) {
    }
  }
}
