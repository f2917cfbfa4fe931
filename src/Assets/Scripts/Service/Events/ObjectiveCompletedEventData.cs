/*
 * Event payload for a completed objective; it stores the owner's object id from Utils.GetObjectId
 * and the objective's asset path, not the object or asset references.
 */
using Assets.Scripts.Service.Objectives;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Events
{
    public class ObjectiveCompletedEventData : BaseEventData
    {
        public long ObjectiveOwnerId { get; private set; }

        public string ObjectiveAssetPath { get; private set; }

        public ObjectiveCompletedEventData(GameObject gameObject, ObjectiveAssetDefinition objective) : base(null)
        {
            ObjectiveOwnerId = Utils.GetObjectId(gameObject);
            ObjectiveAssetPath = objective.AssetPath;
        }
    }
}
