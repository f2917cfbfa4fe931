/*
 * An empty PropertyAttribute that marks fields for a custom inspector drawer.
 */
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public class NavMeshFlagsAttribute : PropertyAttribute
    {
    }
}
