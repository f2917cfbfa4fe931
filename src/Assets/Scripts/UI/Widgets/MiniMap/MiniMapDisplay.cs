/*
 * Draws a rotating, zoomable minimap from three layers: a one-time camera snapshot as the
 * background, the fog-of-war texture over it, and a pooled marker for each registered minimap
 * object. Each frame, Update shifts both images by the camera's look-at point times the zoom. It
 * then matches the markers to the UI service's object list and turns Root to follow the camera's
 * yaw. Marker placement and click handling both rely on the same mapping of world x/z to map x/y.
 * A double click recentres the camera, and a right click sends the queued characters to the
 * nearest routable point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Widgets.MiniMap
{
    public class MiniMapDisplay : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// There are a large number of public members here and below. All should be set in the scene.
        /// </summary>
        public Transform Root;
        public RawImage FogOfWarImage;
        public ObjectPool ShapePool;
        public RawImage BackgroundImage;
        public Camera MiniMapCameraPrefab;
        public Sprite[] ShapeSprites;
        public int MinZoom = 1;
        public int MaxZoom = 5;

        private int mCurrentZoom = 2;
        /// <summary>
        /// Live markers keyed by the MiniMapObject component's instance ID. An entry is added when
        /// an object first appears in the list, and its drawer goes back to ShapePool when the
        /// object drops out.
        /// </summary>
        private Dictionary<int, MiniMapObjectDrawer> mCurrentlyDisplayedObjects = new Dictionary<int, MiniMapObjectDrawer>();
        /// <summary>
        /// Scratch set of the IDs seen in the current frame; it is cleared at the start of each
        /// Update.
        /// </summary>
        private HashSet<int> mVisited = new HashSet<int>();
        private Camera mMiniMapcamera = null;

        /// <summary>
        /// None is -1 so that Circle starts at 0. Drawers index ShapeSprites by this value, so the
        /// sprite array must follow the enum order. Objects with None never register, so -1 is not
        /// used as an index on that path.
        /// </summary>
        public enum Shape
        {
            None = -1,
            Circle,
            Square,
            ConcentricCircles,
            Arrow,
        }

        void Start()
        {
            SetZoom(mCurrentZoom);
            // The camera must exist before RenderMinimapTexture uses it.
            mMiniMapcamera = Instantiate(MiniMapCameraPrefab);
            RenderMinimapTexture();
        }


        /// <summary>
        /// Renders the minimap camera once into its target texture and shows that texture as the
        /// background. The camera is switched off again so it does not render every frame, which
        /// leaves the background as a static snapshot.
        /// </summary>
        void RenderMinimapTexture()
        {
            mMiniMapcamera.gameObject.SetActive(true);
            mMiniMapcamera.Render();
            BackgroundImage.texture = mMiniMapcamera.targetTexture;
            mMiniMapcamera.gameObject.SetActive(false);
        }

        public void IncreaseZoom()
        {
            SetZoom(mCurrentZoom + 1);
        }

        public void DecreaseZoom()
        {
            SetZoom(mCurrentZoom - 1);
        }

        void SetZoom(int newZoom)
        {
            // Clamped into MinZoom..MaxZoom, so with the defaults IncreaseZoom at 5 stays at 5.
            // The zoom scales both images equally in x and y.
            mCurrentZoom = Mathf.Clamp(newZoom, MinZoom, MaxZoom);
            Vector3 scale = new Vector3(mCurrentZoom, mCurrentZoom, 1);
            FogOfWarImage.transform.localScale = scale;
            BackgroundImage.transform.localScale = scale;
        }

        void Update()
        {
            FogOfWarImage.texture = Services.FogOfWar.GetFogTexture();

            // World x/z become map x/y. With zoom 2 and look-at (10, 0, 5) the offset is (-20, 0,
            // -10), then (-20, -10, 0) after the swap, which keeps the look-at point at the map's
            // origin.
            Vector3 offset2D = -mCurrentZoom * Services.UI.CameraMovementScript.CurrentCameraLookAtPos;
            offset2D.y = offset2D.z;
            offset2D.z = 0;
            FogOfWarImage.transform.localPosition = offset2D;
            BackgroundImage.transform.localPosition = offset2D;

            mVisited.Clear();

            // The keys are copied first because new drawers are added to the dictionary inside the
            // loop below, and stale ones are removed in the loop after it.
            List<int> lastDrawings = new List<int>(mCurrentlyDisplayedObjects.Keys);
            IEnumerable<MiniMapObject> currentDrawings = Services.UI.GetMiniMapObjects();
            foreach (MiniMapObject obj in currentDrawings)
            {
                int objId = obj.GetInstanceID();
                MiniMapObjectDrawer drawer;
                if (!mCurrentlyDisplayedObjects.TryGetValue(objId, out drawer))
                {
                    //It's a new object for our minimap, so get a new drawer for it and do the one-time initialization
                    drawer = ShapePool.GetObject().GetComponent<MiniMapObjectDrawer>();
                    mCurrentlyDisplayedObjects[objId] = drawer;
                    drawer.OnFirstSet(this, obj);
                }
                drawer.DrawObject(this, offset2D, mCurrentZoom, obj);
                mVisited.Add(objId);
            }

            foreach (int trackedInstanceId in lastDrawings)
            {
                if (!mVisited.Contains(trackedInstanceId))
                {
                    //We have drawn an item that is no longer flagged to draw in the ui
                    MiniMapObjectDrawer drawer = mCurrentlyDisplayedObjects[trackedInstanceId];
                    ShapePool.ReturnObject(drawer.gameObject);
                    mCurrentlyDisplayedObjects.Remove(trackedInstanceId);
                }
            }

            Vector3 angles = Services.UI.CameraMovementScript.transform.rotation.eulerAngles;
            // The camera's yaw becomes the map's Z rotation, so the map turns with the camera.
            Vector3 targetAngle = new Vector3(0f, 0f, angles.y);
            Root.transform.eulerAngles = targetAngle;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A double click takes precedence and returns, so it never also issues a right-click
            // move.
            if (Services.UI.IsDoubleClicking())
            {
                Vector3 worldPos = GetWorldPosFromMapPos(eventData.position);
                Services.UI.CameraMovementScript.GoToLocation(worldPos);
                Services.UI.ConsumeDoubleClick();
                return;
            }

            if(eventData.button == PointerEventData.InputButton.Right)
            {
                Vector3 worldPos = GetWorldPosFromMapPos(eventData.position);
                Vector3 terrainPos;
                // Searches within 50 units of the clicked point for a position characters can
                // route to; if there is none, only a log line is written.
                if (TerrainService.GetClosestRoutablePosition(worldPos, 50.0f, out terrainPos))
                {
                    InteractionAssetDefinition goHereDef = GlobalGameData.Tuning.GoHere2;
                    InteractionDefData defData = null;

                    // Each character that passes the test adds its own InteractionData. The first
                    // becomes the primary data and the rest go into AdditionalData, so all of them
                    // are queued through one call. If none pass, nothing is queued.
                    foreach (GameObject character in Services.CharacterManager.GetInteractionQueueCharacters())
                    {
                        InteractionData data = new InteractionData(character, Services.Terrain.TerrainObject, Interaction.InteractionPriority.USER_DIRECTED, terrainPos);
                        if (goHereDef.ComprehensiveTest(data))
                        {
                            if (defData == null)
                            {
                                defData = new InteractionDefData(goHereDef, data);
                            }
                            else
                            {
                                if (defData.AdditionalData == null)
                                {
                                    defData.AdditionalData = new List<InteractionData>();
                                }
                                defData.AdditionalData.Add(data);
                            }
                        }
                    }

                    if (defData != null)
                    {
                        // The flag passed is true unless either Shift key is held.
                        bool isShifting = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                        defData.QueueInteractionOnData(!isShifting);
                    }
                }
                else
                {
                    Debug.Log("No right click go here available for click pos" + worldPos);
                }
            }
        }

        /// <summary>
        /// Maps a click back into the world by inverting the fog image's transform. That image
        /// carries both the zoom scale and the camera offset, so its local x/y line up with world
        /// x/z; height is set to 0.
        /// </summary>
        Vector3 GetWorldPosFromMapPos(Vector2 eventPos)
        {
            Vector3 globalLocalPos = FogOfWarImage.transform.worldToLocalMatrix.MultiplyPoint(eventPos);
            globalLocalPos = new Vector3(globalLocalPos.x, 0f, globalLocalPos.y);
            return globalLocalPos;
        }
    }
}
