/*
 * Serialized data only: a replacement object and a child-name prefix, with no behavior.
 */
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public class PrefabReplacer : MonoBehaviour
    {
        public GameObject Replacement;
        public string ChildNameStartsWith = "";
    }
}
