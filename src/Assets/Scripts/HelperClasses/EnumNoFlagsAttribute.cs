using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    // Shows an enum field whose type is [Flags] as a plain single-value popup in the inspector.
    public class EnumNoFlagsAttribute : PropertyAttribute
    {
    }
}
