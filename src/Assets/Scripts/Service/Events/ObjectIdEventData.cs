/*
 * Event payload carrying one long object id, set at construction and read through ObjectId.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Events
{
    public class ObjectIdEventData : BaseEventData
    {
        private long mId;
        public long ObjectId
        {
            get { return mId; }
        }

        public ObjectIdEventData(long id) : base(null)
        {
            mId = id;
        }
    }
}
