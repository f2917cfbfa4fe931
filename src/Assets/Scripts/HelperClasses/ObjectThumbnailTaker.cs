/*
 * Captures catalog thumbnails in the editor through three context-menu steps used in order. Spawn
 * Catalog creates the catalog object at SpawnLocation on the Thumbnail layer. Render Thumbnail
 * renders ThumbnailCamera and copies its pixels into a cached texture. Save Thumbnail writes that
 * texture as a PNG and does nothing until a render has happened. Start reapplies the layer to a
 * spawned object that was kept as serialized data.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace Assets.Scripts.HelperClasses
{
    public class ObjectThumbnailTaker : MonoBehaviour
    {
        public CatalogInfo ObjectCatalog;         //character or item catalog
        public Transform SpawnLocation;
        public Camera ThumbnailCamera;

        public int ThumbnailSize = 256;

        private Texture2D mThumbnailTexture;

        [SerializeField]
        private GameObject mSpawnedObject;

        private void Start()
        {
            // mSpawnedObject is serialized and can survive into play mode, so its layer is set
            // again here.
            if (mSpawnedObject != null)
            {
                Utils.Layers.SetLayerRecursively(mSpawnedObject, Utils.Layers.Thumbnail);
            }
        }

        [ContextMenu("Spawn Catalog")]
        private void SpawnCatalog()
        {
            if (ObjectCatalog != null)
            {
                mSpawnedObject = ObjectCatalog.CreateNewObject(transform, SpawnLocation.transform.position, SpawnLocation.transform.rotation, true, true);
                Utils.Layers.SetLayerRecursively(mSpawnedObject, Utils.Layers.Thumbnail);
            }
        }

        [ContextMenu("Render Thumbnail")]
        private void TakeThumbnail()
        {
            if (!Application.isEditor)
            {
                Debug.Log("Cannot save out thumbnails unless game is running in editor");
                return;
            }

            Camera renderCam = ThumbnailCamera;
            renderCam.Render();

            // ReadPixels reads from the active RenderTexture, so the camera's target must be made
            // active first, and it is cleared again afterwards.
            RenderTexture.active = renderCam.targetTexture;
            if (mThumbnailTexture == null)
            {
                // Created once only; a later change to ThumbnailSize does not resize the cached
                // texture.
                mThumbnailTexture = new Texture2D(ThumbnailSize, ThumbnailSize, TextureFormat.ARGB32, false);
            }
            // Copies a ThumbnailSize square from the bottom-left corner of the render target.
            mThumbnailTexture.ReadPixels(new Rect(0, 0, ThumbnailSize, ThumbnailSize), 0, 0);
            mThumbnailTexture.Apply();
            RenderTexture.active = null;
        }

        [ContextMenu("Save Thumbnail to File")]
        private void SaveThumbnail()
        {
            if (mThumbnailTexture != null)
            {
                string filename = "thumb_" + ObjectCatalog.name;
                Debug.Log("Saving thumbnail " + filename);
                // The path is relative to the working directory; a catalog named Chair is written
                // to Assets/Resources/Thumbnails/thumb_Chair.png.
                ImageUtils.WriteImageToFile(mThumbnailTexture, "Assets/Resources/Thumbnails/" + filename + ".png");
            }
        }
    }
}
