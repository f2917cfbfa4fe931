/*
 * Keeps a locked flag and, through SetLock, switches the listed objects and behaviours on or off
 * to match it.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Routing
{
  public class LockableComponent : MonoBehaviour
  {
    public bool IsLocked = true;

    public Behaviour[] DisabledWhenLocked;
    public Behaviour[] EnabledWhenLocked;
    public GameObject[] HiddenWhenUnlocked;

    /// <summary>
    /// Each entry is set outright rather than toggled, so repeated calls give the same result:
    /// locking shows HiddenWhenUnlocked objects, disables DisabledWhenLocked and enables
    /// EnabledWhenLocked.
    /// </summary>
    public void SetLock( bool isLocked )
    {
      IsLocked = isLocked;

      foreach (GameObject hidden in HiddenWhenUnlocked)
      {
        hidden.SetActive(isLocked);
      }

      foreach (Behaviour behaviour in DisabledWhenLocked)
      {
        behaviour.enabled = !isLocked;
      }

      foreach (Behaviour behaviour in EnabledWhenLocked)
      {
        behaviour.enabled = isLocked;
      }
    }

    public void IsLockedTo( RoutingComponent router )
    {
      // only relevant to certain things

    }
  }
}
