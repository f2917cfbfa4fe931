/*
 * Recycles prefab instances. GetObject pops an inactive instance from the stack, or creates a new
 * child tagged with a PooledObject that points back to this pool. ReturnObject deactivates an
 * instance, pushes it for reuse and can reparent it under the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public class ObjectPool : MonoBehaviour
    {
        public GameObject prefab;

        public bool SetParentToPoolWhenInactive = true;

        private Stack<GameObject> mInactiveInstances = new Stack<GameObject>();

        public GameObject GetObject()
        {
            GameObject result;

            if (mInactiveInstances.Count > 0)
            {
                result = mInactiveInstances.Pop();
            }
            else
            {
                result = Instantiate(prefab, transform);
                // Only new instances are tagged; reused instances already carry the tag, so
                // holders can find which pool to return an object to.
                result.AddComponent<PooledObject>().pool = this;
            }

            result.SetActive(true);

            return result;
        }

        public void ReturnObject(GameObject toReturn)
        {
            toReturn.SetActive(false);
            // Returning the same object twice pushes it twice, so later it could be handed out to
            // two callers.
            mInactiveInstances.Push(toReturn);

            if (SetParentToPoolWhenInactive)
            {
                // Passing false keeps the local position, rotation and scale values instead of
                // preserving the world pose.
                toReturn.transform.SetParent(transform, false);
            }
        }
    }

    [DisallowMultipleComponent]
    public class PooledObject : MonoBehaviour
    {
        public ObjectPool pool;
    }
}
