/*
 * Event payload for a stat change carrying the stat and its old and new values; a change from 5 to
 * 8 is a delta of +3.
 */
using Assets.Scripts.Components.Stats;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Events
{
    public class StatChangedEvent : BaseEventData
    {
        public StatType Stat { get; private set; }

        public int OldValue { get; private set; } 

        public int NewValue { get; private set; }

        public StatChangedEvent(StatType stat, int oldValue, int newValue) : base(null)
        {
            Stat = stat;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
