/*
 * Inspector-read-only record of a resource name for a scene object, set through SetResourceName
 * and cleared to null by the Reset Name context-menu command.
 */
using Assets.Scripts.HelperClasses;
using UnityEngine;

namespace Assets.Scripts.Components.Tuning
{
    [ExecuteInEditMode]
    public class ResourceDBNameComponent : MonoBehaviour
    {
        [SerializeField]
        [ReadOnly]
        private string m_ResourceName;
        public string ResourceName => m_ResourceName;

        public void SetResourceName(string name)
        {
            m_ResourceName = name;
        }

        [ContextMenu("Reset Name")]
        public void ResetName()
        {
            m_ResourceName = null;
        }
    }
}
