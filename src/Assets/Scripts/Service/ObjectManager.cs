/*
 * Keeps a registry from long object ids to the ObjectIdComponent of each live object, and uses it
 * to save and restore level state. Components register and unregister themselves. Save writes each
 * registered object's data. Load restores registered objects that have saved data, destroys ones
 * recorded as destroyed, spawns saved objects that are not present from their catalog prefab path,
 * rebuilds nav meshes and then sends OnRestore. The next-id counter, the set of destroyed ids and
 * the fractional loot carry-over are persisted fields. Loot-roll scaling and prefab pooling sit
 * alongside.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.HelperClasses;
using UnityEngine;
using System;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class ObjectManager : MonoBehaviour, IPersistable, IService
    {
        public const long kInvalidObjectId = 0;
        /// <summary>
        /// Load never destroys the object with this id, even if it is recorded in
        /// mDestroyedSceneObjects.
        /// </summary>
        public const long kTerrainObjectId = -1;

        /// <summary>
        /// Post-increment returns the current counter and then advances it. With the default start
        /// of 1, the first call returns 1 and the next returns 2, so handed-out ids stay clear of 0
        /// and the negative ids.
        /// </summary>
        public long GetNextInstancedObjectId()
        {
            return m_NextInstancedObjectId++;
        }

        private bool mTrackingObjects = false;
        private HashSet<long> mTrackedObjects;
        /// <summary>
        /// Null until StartTrackingObjects runs and again after StopTrackingObjects, so enumerating
        /// it outside a tracking window gets null.
        /// </summary>
        public IEnumerable<long> TrackedObjects => mTrackedObjects;

        public void ServiceInit()
        {
            // Every active ObjectIdComponent in the loaded scenes is told to restore itself when
            // the service initialises.
            ObjectIdComponent[] idComponents = UnityEngine.Object.FindObjectsOfType<ObjectIdComponent>();
            foreach (ObjectIdComponent idComponent in idComponents)
            {
                idComponent.OnRestoreFromPersistence();
            }
        }

        public void ServiceStart()
        { }

        public void SetLogInvalidRegisters(bool shouldLog)
        {
            mLogInvalidRegisters = shouldLog;
        }

        public void StartTrackingObjects()
        {
            // A fresh set is made on each call, so starting again discards ids gathered earlier.
            mTrackedObjects = new HashSet<long>();
            mTrackingObjects = true;
        }

        public void StopTrackingObjects()
        {
            mTrackedObjects = null;
            mTrackingObjects = false;
        }

        /// <summary>
        /// Returns false only when a different component already holds the id. Registering the same
        /// component twice returns true and changes nothing.
        /// </summary>
        public bool RegisterObject(ObjectIdComponent comp)
        {
            // See if another objecct is registered with the same ID
            // If so, don't overwrite
            if (mObjects.ContainsKey(comp.Id) && mObjects[comp.Id] != comp)
            {
                if (mLogInvalidRegisters)
                {
                    Debug.LogError("ObjectIdComp " + comp + " attempting to register in ObjectManager even though " + mObjects[comp.Id] + " is already registered with the same id:" + comp.Id);
                }
                return false;
            }

            mObjects[comp.Id] = comp;
            if (mTrackingObjects)
            {
                mTrackedObjects.Add(comp.Id);
            }

            return true;
        }

        public void UnregisterObject(long objectId)
        {
            mObjects.Remove(objectId);
            if (mTrackingObjects)
            {
                mTrackedObjects.Remove(objectId);
            }
            // Only negative ids are recorded as destroyed. Because that map is persisted, a later
            // Load destroys the matching object. Id -1 (terrain) is still recorded, but Load skips
            // it.
            if (objectId < 0)
                mDestroyedSceneObjects[objectId] = true;
        }

        /// <summary>
        /// Returns the GameObject that owns the provided object ID.
        /// </summary>
        /// <param name="objectId">The object ID to query.</param>
        /// <returns>The GameObject that is managed by the object ID, or null if the
        /// object ID is invalid.</returns>
        public GameObject GetObject(long objectId)
        {
            ObjectIdComponent m;
            return mObjects.TryGetValue(objectId, out m) ? m.gameObject : null;
        }

        /// <summary>
        /// Serializes the save data for the currently existing objects in the scene
        /// </summary>
        public void Save(LevelSaveData data)
        {
            // A destroyed component compares equal to null under Unity's overload, so stale
            // entries are skipped rather than throwing.
            foreach (var pair in mObjects)
            {
                var poi = pair.Value;

                if (poi == null)  // other scenes may have unloaded so this reference might become null
                    continue;
                
                var go = poi.gameObject;
                if (go == null)
                {
                    Debug.LogError("Uuuuuuh null object in object manager. HOW?!");
                    continue;
                }

                // Objects that CharacterManager reports as global saved characters are left out of
                // the level data.
                if (Service.Services.CharacterManager.IsGlobalSavedCharacter(poi.Id))
                    continue;

                // Objects for which SaveGameObject returns null are not added.
                var gameObjectData = PersistenceService.SaveGameObject(poi.Id, go);
                if (gameObjectData != null)
                {
                    data.AllGameObjects.Add(gameObjectData);
                }
            }
        }

        /// <summary>
        /// Load the data for currently existing objects. Also load data not currently existing
        /// in this world which is then spawned. This is useful for having the same objects exist
        /// across multiple levels.
        /// </summary>
        public void Load(LevelSaveData saveData)
        {
            // handle objects that already exist
            HashSet<long> serializedObjects = new HashSet<long>(mObjects.Keys);
            // serializedObjects starts with every registered id, so the spawning pass below never
            // creates an object whose id is already registered, whether or not it had saved data.
            List<GameObject> objectsToDestroy = new List<GameObject>();
            List<GameObject> loadedObjects = new List<GameObject>();
            foreach (var poi in mObjects.Values)
            {
                Int64 id = poi.Id;
                var gameObjectData = saveData.GetGameObject(id);
                if (gameObjectData != null)
                {
                    // inject onto existing
                    PersistenceService.RestoreGameObject(poi.gameObject, gameObjectData);
                    serializedObjects.Add(id);
                    loadedObjects.Add(poi.gameObject);
                }
                else if (id != kTerrainObjectId && mDestroyedSceneObjects.ContainsKey(id))
                {
                    // object was destroyed in the save
                    objectsToDestroy.Add(poi.gameObject);
                }
            }

            // handle spawning new objects
            foreach (var gameObjectData in saveData.AllGameObjects)
            {
                // Saved entries with no registered object are spawned from the catalog. A missing
                // prefab path or an unknown catalog entry logs a warning and skips that entry.
                if (serializedObjects.Contains(gameObjectData.Id))
                {
                    continue;
                }

                if (string.IsNullOrEmpty(gameObjectData.PrefabPath))
                {
                    Debug.LogWarning("could not load " + gameObjectData.DebugName +  " because its prefab path was null");
                    continue;
                }

                CatalogInfo info = CatalogService.GetCatalogFromPath(gameObjectData.PrefabPath);
                if (info == null)
                {
                    Debug.LogWarning("could not load " + gameObjectData.DebugName +
                        " because its prefab path is not in the DB : " + gameObjectData.PrefabPath);
                    continue;
                }

                GameObject go = info.CreateNewObject(false);
                PersistenceService.RestoreGameObject(go, gameObjectData, true);

                loadedObjects.Add(go);
            }

            foreach (GameObject obj in objectsToDestroy)
            {
                // Destruction runs after spawning, once both passes over the save data are done.
                Utils.DestroyObjectSafe(obj);
            }

            // Nav meshes are rebuilt after all spawns and destroys, and before any OnRestore
            // handler runs.
            TerrainService.BuildAllLocalNavMeshes();

            // we call after restore so all objects have been loaded
            foreach (GameObject obj in loadedObjects)
            {
                // DontRequireReceiver lets objects without an OnRestore method pass silently.
                obj.SendMessage("OnRestore", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Adds multiplier times each matching count to the count itself, carrying the rounding
        /// remainder per asset path. Example: a count of 3 and multiplier 0.5 give 1.5.
        /// Mathf.RoundToInt rounds to even, giving 2, so the count becomes 5 and -0.5 is kept. The
        /// same roll next time gives 1.0, adding 1 and leaving 0.
        /// </summary>
        public void ModifyLootRoll(Dictionary<CatalogInfo, int> lootDrops, float multiplier, InventoryItemType requiredLootType)
        {
            if (multiplier == 0)
                return;

            // UNCATEGORIZED means every entry is scaled, whatever its item type.
            bool allLoot = requiredLootType == InventoryItemType.UNCATEGORIZED;
            // Keys are collected and changed in a second loop, because assigning into lootDrops
            // while enumerating it would invalidate the enumerator.
            List<CatalogInfo> newKeys = new List<CatalogInfo>();
            foreach (var kvp in lootDrops)
            {
                // the item should be dropped
                if (allLoot || kvp.Key.ItemType == requiredLootType)
                {
                    // adjust drop chance
                    float newDropCount = kvp.Value * multiplier;
                    string path = kvp.Key.AssetPath;
                    // Entries sharing an AssetPath share one remainder, so fractions from several
                    // rolls, and across saves, accumulate together.
                    if (mLeftOverLoot.ContainsKey(path))
                    {
                        mLeftOverLoot[path] += newDropCount;
                    }
                    else
                    {
                        mLeftOverLoot[path] = newDropCount;
                    }

                    newKeys.Add(kvp.Key);
                }
            }

            foreach (var key in newKeys)
            {
                string path = key.AssetPath;
                float newDropCount = mLeftOverLoot[path];
                int roundedNewDropCount = Mathf.RoundToInt(newDropCount);
                lootDrops[key] += roundedNewDropCount;
                // The kept remainder lies between -0.5 and 0.5 and feeds the next roll.
                mLeftOverLoot[path] = newDropCount - roundedNewDropCount;
            }
        }

        /// <summary>
        /// One pool is made per canonical object, keyed by its instance id. The first request adds
        /// an ObjectPool component to PoolOwner, so PoolOwner must be assigned before then.
        /// </summary>
        public GameObject GetOrCreatePropFromPool(GameObject canonical)
        {
            int instanceId = canonical.GetInstanceID();
            if (!mPropPools.ContainsKey(instanceId))
            {
                ObjectPool pool = PoolOwner.AddComponent<ObjectPool>();
                pool.prefab = canonical;
                mPropPools[instanceId] = pool;
            }

            return mPropPools[instanceId].GetObject();
        }

        /// <summary>
        /// Only objects carrying a PooledObject linked to a pool go back. Anything else is
        /// destroyed, and false is returned.
        /// </summary>
        public bool ReturnObjectToPool(GameObject toReturn)
        {
            PooledObject comp = toReturn.GetComponent<PooledObject>();
            if (comp != null && comp.pool != null)
            {
                comp.pool.ReturnObject(toReturn);
                return true;
            }
            Debug.LogWarning(toReturn.name + " doesn't have a pool. destroying");
            Destroy(toReturn);
            return false;
        }

        /// <summary>
        /// With no ObjectManager service available, a fresh instance is made and nothing is pooled.
        /// </summary>
        public static GameObject GetFromPool(GameObject canonical)
        {
            if (Services.ObjectManager != null)
            {
                return Services.ObjectManager.GetOrCreatePropFromPool(canonical);
            }

            return GameObject.Instantiate(canonical);
        }

        /// <summary>
        /// The argument is the instance being returned. Without the service it is destroyed, and
        /// false is returned.
        /// </summary>
        public static bool ReturnToPool(GameObject canonical)
        {
            if (Services.ObjectManager != null)
            {
                return Services.ObjectManager.ReturnObjectToPool(canonical);
            }

            GameObject.Destroy(canonical);
            return false;
        }

        /// <summary>
        /// Persisted so that ids handed out after a load continue from the saved counter.
        /// </summary>
        [PersistedField]
        private long m_NextInstancedObjectId = 1;

        //non-persisted
        private Dictionary<long, ObjectIdComponent> mObjects = new Dictionary<long, ObjectIdComponent>();

        /// <summary>
        /// Used as a set: only true is ever stored.
        /// </summary>
        [PersistedField]
        private Dictionary<long, bool> mDestroyedSceneObjects = new Dictionary<long, bool>();

        [PersistedField]
        private Dictionary<string, float> mLeftOverLoot = new Dictionary<string, float>();

        private bool mLogInvalidRegisters = true;

        /// <summary>
        /// Keyed by GetInstanceID of the canonical object. These keys hold only within one session,
        /// which is why the pools are not persisted.
        /// </summary>
        private Dictionary<int, ObjectPool> mPropPools = new Dictionary<int, ObjectPool>();

        public GameObject PoolOwner;
    }
}
