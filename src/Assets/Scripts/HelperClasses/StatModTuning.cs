/*
 * A serializable record of one stat change: the stat, how it is modified and by what value.
 */
using System;
using Assets.Scripts.Components.Stats;
using UnityEngine;
using static Assets.Scripts.Components.Stats.StatModifier;

namespace Assets.Scripts.HelperClasses
{
    [Serializable]
    public class StatModTuning
    {
        public StatType Type;
        public ModificationType ModificationType;
        public float Value;
    }
}
