/*
 * Renders character thumbnails in an offscreen room, one step per frame, and can also save
 * screenshots of the main view. RefreshThumbnail queues a character description once per game
 * object instance id. Update takes the next entry from the queue and copies the character's
 * thumbnail model into the room on the following frame. On each frame after that it renders one
 * thumbnail type's camera into that description's texture. When no types are left it removes the
 * copy and fires a delayed kThumbnailsRendered event carrying the instance id. ServiceStart must
 * run before any entry is processed, and ServiceInit before SaveScreenshot.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service.Events;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class ThumbnailService : MonoBehaviour, IService
    {
        /// <summary>
        /// Replacements are matched by shader name: ServiceStart keys each entry by Original.name,
        /// so a later entry with the same name overwrites an earlier one.
        /// </summary>
        [System.Serializable]
        public class ShaderReplacement
        {
            public Shader Original;
            public Shader Replacement;
        }
        public ShaderReplacement[] ShaderReplacements;

        /// <summary>
        /// The instantiated room is searched for a child named "Location", which parents the model
        /// copy, and for cameras named after each type plus "Camera", such as "PortraitCamera".
        /// </summary>
        public GameObject ThumbnailGenerationRoomPrefab;
        public Camera ScreenshotCamera;
        /// <summary>
        /// When true, TearDownThumbnailObject leaves the model copy in the room.
        /// </summary>
        public bool DebuggingPlacement = false;

        public enum ThumbnailType
        {
            Portrait,
            FullBody
        }

        /// <summary>
        /// Holds one kThumbnailSize by kThumbnailSize ARGB32 texture without mipmaps, plus a sprite
        /// covering the whole texture.
        /// </summary>
        public class SavedThumbnail
        {
            public ThumbnailType ThumbType;
            public Texture2D ThumbnailTexture;
            public Sprite ThumbnailSprite;

            public SavedThumbnail(ThumbnailType type)
            {
                ThumbType = type;
                int size = kThumbnailSize;
                ThumbnailTexture = new Texture2D(size, size, TextureFormat.ARGB32, false);
                ThumbnailSprite = Sprite.Create(ThumbnailTexture, new Rect(0, 0, size, size), new Vector2(size / 2, size / 2));
            }

            /// <summary>
            /// A finalizer runs during garbage collection, so it only queues the objects and Update
            /// destroys them later. The casts to object test the plain reference and bypass Unity's
            /// overloaded null comparison.
            /// </summary>
            ~SavedThumbnail()
            {
                if((object)ThumbnailTexture != null)
                {
                    QueueDestroy(ThumbnailTexture);
                    ThumbnailTexture = null;
                }
                if((object)ThumbnailSprite != null)
                {
                    QueueDestroy(ThumbnailSprite);
                    ThumbnailSprite = null;
                }
            }
        }

        /// <summary>
        /// Counts only waiting entries, not the one currently being rendered.
        /// </summary>
        public int QueueSize { get { return mThumbnailQueue.Count; } }

        public const int kThumbnailSize = 512;
        public const int kThumbnailDepth = 24;

        private List<CharacterDescriptionComponent> mThumbnailQueue = new List<CharacterDescriptionComponent>();
        /// <summary>
        /// Keyed by game object instance id and covering both queued and in-progress characters, so
        /// duplicate requests are dropped. An entry is removed only when its rendering finishes.
        /// </summary>
        private Dictionary<int, CharacterDescriptionComponent> mRequestedThumbnails = new Dictionary<int, CharacterDescriptionComponent>();
        private CharacterDescriptionComponent mCurrentlyRendering = null;
        private GameObject mModelCopy;
        private Transform mModelParent;
        private GameObject mThumbnailGenerationRoom;
        private Dictionary<ThumbnailType, Camera> mCameras;
        private List<ThumbnailType> mThumbnailTypes;
        /// <summary>
        /// Index into mThumbnailTypes for the type to render next.
        /// </summary>
        private int mCurrentThumbnailIndex = 0;
        /// <summary>
        /// Set when a character is dequeued, so that its model is copied on the next frame instead
        /// of the same frame.
        /// </summary>
        private bool mModelNeedsSetup = false;
        private Texture2D mScreenshotTexture;
        

        private Dictionary<string, ShaderReplacement> mShaderReplacements = new Dictionary<string, ShaderReplacement>();

        /// <summary>
        /// Static and locked because finalizers of any SavedThumbnail can add to it.
        /// </summary>
        private static readonly List<UnityEngine.Object> sPendingDestroy = new List<UnityEngine.Object>();

        private static void QueueDestroy(UnityEngine.Object obj)
        {
            lock (sPendingDestroy)
            {
                sPendingDestroy.Add(obj);
            }
        }

        private static void DestroyPendingObjects()
        {
            lock (sPendingDestroy)
            {
                foreach (UnityEngine.Object obj in sPendingDestroy)
                {
                    UnityEngine.Object.Destroy(obj);
                }
                sPendingDestroy.Clear();
            }
        }

        

        /// <summary>
        /// The screenshot texture takes its size from the camera's target texture, so
        /// ScreenshotCamera needs a targetTexture assigned.
        /// </summary>
        public void ServiceInit()
        {
            if (ScreenshotCamera != null)
            {
                RenderTexture screenShotTexture = ScreenshotCamera.targetTexture;
                mScreenshotTexture = new Texture2D(screenShotTexture.width, screenShotTexture.height, TextureFormat.ARGB32, false);
            }
        }

        public void ServiceStart()
        {
            mThumbnailGenerationRoom = GameObject.Instantiate(ThumbnailGenerationRoomPrefab);
            mModelParent = mThumbnailGenerationRoom.transform.Find("Location");
            mCameras = new Dictionary<ThumbnailType, Camera>();
            mThumbnailTypes = new List<ThumbnailType>();
            // A type with no matching camera is left out of mThumbnailTypes and mCameras, so it is
            // never rendered.
            foreach (ThumbnailType type in System.Enum.GetValues(typeof(ThumbnailType)))
            {
                Transform currentTrans = mThumbnailGenerationRoom.transform.Find(type.ToString() + "Camera");
                if (currentTrans != null)
                {
                    Camera currentCamera = currentTrans.GetComponent<Camera>();
                    if(currentCamera != null)
                    {
                        mCameras[type] = currentCamera;
                        mThumbnailTypes.Add(type);
                    }
                }
            }

            foreach(ShaderReplacement shaderReplacement in ShaderReplacements)
            {
                mShaderReplacements[shaderReplacement.Original.name] = shaderReplacement;
            }
        }


        private void OnDestroy()
        {
            if(mScreenshotTexture != null)
            {
                UnityEngine.Object.Destroy(mScreenshotTexture);
                mScreenshotTexture = null;
            }
        }

        /// <summary>
        /// Example with both types present: frame 1 dequeues, frame 2 sets up the copy, frame 3
        /// renders Portrait, frame 4 renders FullBody, and on frame 5 RenderThumbnail returns
        /// false, so the copy is removed and the event fires. A character with n types therefore
        /// takes n + 3 frames.
        /// </summary>
        void Update()
        {
            // Runs every frame, so queued Unity objects are destroyed on the main thread.
            DestroyPendingObjects();
            if (mModelNeedsSetup)
            {
                SetupThumbnailObj(mCurrentlyRendering);
                mModelNeedsSetup = false;
                mCurrentThumbnailIndex = 0;
            }
            else if (mCurrentlyRendering != null)
            {
                int charInstanceId = mCurrentlyRendering.gameObject.GetInstanceID();

                if (RenderThumbnail(mCurrentlyRendering))
                {
                    mCurrentThumbnailIndex += 1;
                }
                else
                {
                    // Removing the id lets a later RefreshThumbnail queue this character again.
                    mRequestedThumbnails.Remove(charInstanceId);
                    mCurrentlyRendering = null;
                    TearDownThumbnailObject();
                    Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kThumbnailsRendered, charInstanceId);
                }
            }
            else if (mThumbnailQueue.Count > 0)
            {
                CharacterDescriptionComponent nextDesc = mThumbnailQueue[0];
                mThumbnailQueue.RemoveAt(0);
                mCurrentlyRendering = nextDesc;
                mModelNeedsSetup = true;
            }
        }

        private void SetupThumbnailObj(CharacterDescriptionComponent characterDescription)
        {
            CharacterInstanceComponent charInstance = characterDescription.Instantiated;
            // Returning without a copy makes RenderThumbnail fail on the next frame. The character
            // then finishes at once, and the event fires with its textures unchanged.
            if (charInstance == null || charInstance.ThumbnailModel == null)
            {
                return;
            }

            EquipmentRendererComponent equipRenderComp = charInstance.GetComponent<EquipmentRendererComponent>();
            string heldBoneName = null;
            // The live carry bone's name is used to hide the bone of the same name in the copy,
            // found by a recursive search.
            if(equipRenderComp != null && equipRenderComp.CarryBone != null)
            {
                heldBoneName = equipRenderComp.CarryBone.name;
            }
            
            mModelCopy = GameObject.Instantiate<GameObject>(charInstance.ThumbnailModel, mModelParent);

            if(heldBoneName != null)
            {
                Transform heldBoneTrans = Utils.FindChildRecursive(mModelCopy.transform, heldBoneName);
                if(heldBoneTrans != null)
                {
                    heldBoneTrans.gameObject.SetActive(false);
                }
            }


            // The ObjectIdComponents in the copy are disabled.
            ObjectIdComponent[] idComponents = mModelCopy.GetComponentsInChildren<ObjectIdComponent>();
            foreach(ObjectIdComponent objIdComp in idComponents)
            {
                objIdComp.enabled = false;
            }

            Components.PostureComponent postureComp = charInstance.GetComponent<Components.PostureComponent>();
            Components.Stats.MoodTrackerComponent moodTracker = charInstance.GetComponent<Components.Stats.MoodTrackerComponent>();
            VariableBodyPartsComponent variableParts = mModelCopy.GetComponent<VariableBodyPartsComponent>();

            // The copy takes the live character's current eye and mouth tile indices.
            if(variableParts != null && moodTracker != null)
            {
                variableParts.ApplyAnimatedTileIndex("Eyes", moodTracker.EyesIndex);
                variableParts.ApplyAnimatedTileIndex("Mouth", moodTracker.MouthIndex);
            }

            mModelCopy.transform.localPosition = Vector3.zero;
            mModelCopy.transform.localRotation = Quaternion.identity;

            // The copy must have an Animator and the instance a PostureComponent. AlwaysAnimate
            // keeps the animator updating whether or not it is visible.
            Animator modelAnimator = mModelCopy.GetComponentInChildren<Animator>();
            modelAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            modelAnimator.runtimeAnimatorController = postureComp.DefaultAnimatorController;
            modelAnimator.enabled = true;
            Utils.Layers.SetLayerRecursively(mModelCopy, Utils.Layers.Thumbnail);

            Renderer[] renderers = mModelCopy.GetComponentsInChildren<Renderer>();
            foreach(Renderer rend in renderers)
            {
                ReplaceShadersIfNecessary(rend);
            }

            // Each tuning entry places its type's camera. A tuned type missing from mCameras
            // throws, because the dictionary indexer is used.
            foreach(CharacterInstanceComponent.ThumbnailCameraTuning thumbTuning in charInstance.ThumbnailTuning)
            {
                Camera thumbCamera = mCameras[thumbTuning.ThumbType];
                thumbCamera.transform.localPosition = thumbTuning.CameraPosition;
                thumbCamera.transform.localEulerAngles = thumbTuning.CameraRotation;
            }

        }

        private void TearDownThumbnailObject()
        {
            if(mModelCopy != null && DebuggingPlacement == false)
            {
                Animator animator = mModelCopy.GetComponentInChildren<Animator>();
                animator.enabled = false; 
                Utils.DestroyObjectSafe(mModelCopy);
                mModelCopy = null;
            }
        }

        /// <summary>
        /// Renderer.materials returns per-renderer material instances, so swapping shaders here
        /// changes only the copy and leaves shared materials alone.
        /// </summary>
        private void ReplaceShadersIfNecessary(Renderer objRend)
        {
            var originalMats = objRend.materials;
            foreach(Material mat in objRend.materials)
            {
                string shaderName = mat.shader.name;
                ShaderReplacement foundReplacement = null;

                if (mShaderReplacements.TryGetValue(shaderName, out foundReplacement))
                {
                    mat.shader = foundReplacement.Replacement;
                }
            }
        }

        /// <summary>
        /// Returns true after rendering one type. It returns false when there is no copy or every
        /// type has already been rendered.
        /// </summary>
        private bool RenderThumbnail(CharacterDescriptionComponent characterDescription)
        { 
            if(mModelCopy == null)
            {
                return false;
            }

            if(mThumbnailTypes.Count <= mCurrentThumbnailIndex)
            {
                return false;
            }

            ThumbnailType currentType = mThumbnailTypes[mCurrentThumbnailIndex];
            Camera usedCamera = mCameras[currentType];
            // The camera is rendered first, then its target is made active, so ReadPixels copies
            // that frame into the description's texture starting at the origin. Apply uploads the
            // pixels, and clearing active restores the default target.
            usedCamera.Render();
            RenderTexture.active = usedCamera.targetTexture;

            Texture2D readableTexture = characterDescription.GetThumbTexture(currentType);
            readableTexture.ReadPixels(new Rect(0, 0, readableTexture.width, readableTexture.height), 0, 0);
            readableTexture.Apply();
            RenderTexture.active = null; 

            return true;
        }

        public void RefreshThumbnail(CharacterDescriptionComponent characterDescription)
        {
            int charInstanceId = characterDescription.gameObject.GetInstanceID();
            // Requests for an instance id already queued or rendering are ignored silently.
            if (!mRequestedThumbnails.ContainsKey(charInstanceId))
            {
                // The description must already have its thumbnail textures, because
                // RenderThumbnail writes into them.
                if (characterDescription.AreThumbnailsGenerated())
                {
                    mThumbnailQueue.Add(characterDescription);
                    mRequestedThumbnails[charInstanceId] = characterDescription;
                }
                else
                {
                    Debug.LogError("Attempting to refresh thumbnails for " + characterDescription.name + " without making sure they have thumbnails generated first");
                }
            }
        }


        /// <summary>
        /// Copies the main camera's pose and renders one frame into mScreenshotTexture, then writes
        /// it as PNG to the path. Any file error from WriteAllBytes propagates. Returns false only
        /// when no ScreenshotCamera is set.
        /// </summary>
        public bool SaveScreenshot(string path)
        {
            if(ScreenshotCamera != null)
            {
                ScreenshotCamera.transform.position = Camera.main.transform.position;
                ScreenshotCamera.transform.rotation = Camera.main.transform.rotation;
                ScreenshotCamera.Render();
                RenderTexture.active = ScreenshotCamera.targetTexture;
                mScreenshotTexture.ReadPixels(new Rect(0, 0, mScreenshotTexture.width, mScreenshotTexture.height), 0, 0);
                mScreenshotTexture.Apply();
                RenderTexture.active = null;

                byte[] pngData = mScreenshotTexture.EncodeToPNG();
                System.IO.File.WriteAllBytes(path, pngData);

                return true;
            }
            return false;
        }
    }
}
