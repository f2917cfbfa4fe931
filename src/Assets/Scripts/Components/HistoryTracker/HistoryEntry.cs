/*
 * Persisted record of one history event: asset path, target id, timestamp and world location.
 */
using UnityEngine;
using Assets.Scripts.Service.Persistence;

namespace Assets.Scripts.Components.HistoryTracker
{
    [PersistedClass]
    public class HistoryEntry
    {
        public string AssetPath;
        public long TargetId;
        public long TimeStamp;
        public Vector3 Location;
    }
}
