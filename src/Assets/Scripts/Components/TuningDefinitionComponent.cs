using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components {
  public abstract class TuningDefinitionComponent : MonoBehaviour {
    public string GetAssetPath() {
      return gameObject.GetComponent<ResourceDBNameComponent>().ResourceName;
    }

    /// <summary>
    /// Two definitions are equal when their resource asset paths match, even if they are different
    /// instances.
    /// </summary>
    public override bool Equals(object other) {
      TuningDefinitionComponent otherDef = other as TuningDefinitionComponent;
      if (otherDef == null)
        return false;
      else
        return string.Compare(GetAssetPath(), otherDef.GetAssetPath()) == 0;
    }

    public override int GetHashCode() {
      return base.GetHashCode();
    }

    public static bool operator ==(TuningDefinitionComponent a, TuningDefinitionComponent b) {
      // If both are null, or both are same instance, return true.
      if (System.Object.ReferenceEquals(a, b)) {
        return true;
      }
      // If one is null, but not both, return false.
      if (((object)a == null) || ((object)b == null)) {
        return false;
      }
      // Return true if the fields match:
      return a.Equals(b);
    }

    public static bool operator !=(TuningDefinitionComponent a, TuningDefinitionComponent b) {
      return !(a == b);
    }

    public virtual void OnLoadedByResourceDB() { }
  }
}
