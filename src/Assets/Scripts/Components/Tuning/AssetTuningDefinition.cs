/*
 * Base class for tuning assets that gives each one an asset path used as its identity. Equals,
 * GetHashCode and the == and != operators compare by that path rather than by object reference.
 * Subclasses override OnLoadedByResourceDB to register themselves in static lookups when the
 * resource database loads them.
 */
using Assets.Scripts.HelperClasses;
using UnityEngine;

namespace Assets.Scripts.Components.Tuning
{
    [ExecuteInEditMode]
    public class AssetTuningDefinition : ScriptableObject
    {
        [SerializeField]
        [ReadOnly]
        private string m_AssetPath;
        public string AssetPath => m_AssetPath;

        /// <summary>
        /// The inspector shows the path read-only, so this call is how it gets set; the value is
        /// stored as given.
        /// </summary>
        public void SetAssetPath(string name)
        {
            m_AssetPath = name;
        }

        public override bool Equals(object other)
        {
            AssetTuningDefinition _tuning = other as AssetTuningDefinition;
            if (_tuning == null)
            {
                return false;
            }
            
            return string.Compare(AssetPath, _tuning.AssetPath) == 0;
        }

        public override int GetHashCode()
        {
            return m_AssetPath != null ? m_AssetPath.GetHashCode() : base.GetHashCode();
        }

        public virtual void OnLoadedByResourceDB()
        {
        }
        
        public static bool operator ==(AssetTuningDefinition a, AssetTuningDefinition b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((object)a == null)
            {
                return false;
            }

            // Casting to object gives a plain reference test, so neither null check re-enters this
            // operator.
            if ((object)b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(AssetTuningDefinition a, AssetTuningDefinition b)
        {
            return !(a == b);
        }
    }
}
