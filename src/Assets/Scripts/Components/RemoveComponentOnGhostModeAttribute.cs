using System;

namespace Assets.Scripts.Components
{
    // Marks a component to be removed from its object when the object is put in ghost mode.
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class RemoveComponentOnGhostModeAttribute : Attribute
    {
    }
}
