/*
 * Refers to a GameObject by a long object id instead of holding a direct reference; Get resolves
 * the id through the object manager on each call, and equality and hashing use only the id.
 */
using UnityEngine;

namespace Assets.Scripts.Service.Persistence
{
    [PersistedClass]
    public class GameObjectRef
    {
        private long mObjectId;

        public long RefId
        {
            get { return mObjectId; }
        }

        /// <summary>
        /// A null object leaves the id at its default of 0.
        /// </summary>
        public GameObjectRef(GameObject obj)
        {
            if (obj != null)
            {
                mObjectId = Utils.GetObjectIdNoAdd(obj);
            }
        }

        public GameObjectRef(long objectId)
        {
            mObjectId = objectId;
        }

        /// <summary>
        /// Two refs are equal when their ids match, even if they were built from different
        /// GameObject instances.
        /// </summary>
        public override bool Equals(object obj)
        {
            GameObjectRef cObj = obj as GameObjectRef;
            return cObj != null && cObj.mObjectId == mObjectId;
        }

        public override int GetHashCode()
        {
            return mObjectId.GetHashCode();
        }

        public GameObject Get()
        {
            return Services.ObjectManager.GetObject(mObjectId);
        }
    }
}
