using System;

namespace Assets.Scripts.Components.Tuning
{
    // Documents a tuning field for the data tools: whether designers may leave it empty, and what it is for.
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class DataScriberAttribute : Attribute
    {
        public bool Optional;

        public string Tooltip;
    }
}
