/*
 * Abstract spawn marker. When the level-loaded callback fires, it asks the subclass for a premade
 * id and spawns at its own position and rotation. It then destroys its own game object. Subclasses
 * supply the id and the spawn itself, and the editor draws a colored cube to mark the placement.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.LevelInitialization
{
    public abstract class BaseSpawnPoint : MonoBehaviour, ILevelLoadedListener
    {
        public CatalogInfo DescriptionCatalog;

        public Color GizmoColor = Color.green;

        public bool SpawnOnlyInDirectScenePlay = false;

        public abstract int GetPremadeId();

        public abstract GameObject Spawn(int premadeId, Vector3 position, Quaternion rotation);

        public virtual void OnLevelLoaded()
        {
            // With the flag set, the marker neither spawns nor destroys itself when
            // Services.IsRunDirectlyFromScene is false.
            if (SpawnOnlyInDirectScenePlay && !Services.IsRunDirectlyFromScene)
            {
                return;
            }

            SpawnAndDestroySelf();
        }

        public GameObject SpawnAndDestroySelf()
        {
            var returnObject = Spawn(GetPremadeId(), transform.position, transform.rotation);
            // The marker is destroyed only after Spawn has read its transform, and the spawned
            // object is still returned.
            Utils.DestroyObjectSafe(gameObject);
            return returnObject;
        }

        public virtual void OnDrawGizmos()
        {
            Gizmos.color = GizmoColor;
            Gizmos.DrawCube(transform.position, transform.localScale);
        }
    }
}
