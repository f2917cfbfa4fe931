using System;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    // Shows a [Flags] enum field as a checklist of its values in the inspector.
    public class FlagsChecklistAttribute : PropertyAttribute
    {
        public readonly Type EnumType;

        public FlagsChecklistAttribute(Type enumType)
        {
            EnumType = enumType;
        }
    }
}
