using Assets.Scripts.GameStates;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public class NavMeshFlagsAttribute : PropertyAttribute
    {
    }
}
