/*
 * Relationship bit flags; besides NONE, only HAS_MET (bit 0) is defined.
 */
using System;

namespace Assets.Scripts.Components.Relationships
{
    [Flags]
    public enum RelationshipFlags
    {
        NONE = 0,
        HAS_MET = 1 << 0
    }
}
