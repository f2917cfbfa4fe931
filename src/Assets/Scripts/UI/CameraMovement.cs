/*
 * Keeps the camera's yaw/pitch, a look-at point and a zoom distance, each position and zoom paired
 * with a desired value. Input, GoToLocation, FollowTarget and ChangeZoom only move the desired
 * values. Update then eases the current look-at and zoom toward them and rebuilds the transform
 * from the three values in ApplyToTransform. SetToInitialCamera, LockToCurrentLocation and Load
 * set current and desired together and apply at once, so the camera jumps instead of gliding.
 * Rotation is never smoothed and takes effect in the same frame.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI
{
    // RTS camera on the main camera: orbits a look-at point on the ground at a zoom distance.
    // The player pans the look-at point, rotates around it and zooms; scripts move it with GoToLocation,
    // FollowTarget, ChangeZoom and LockToCurrentLocation (taking over from a cinemachine transition camera).
    [DisallowMultipleComponent]
    public class CameraMovement : MonoBehaviour
    {
        /// <summary>
        /// Holds the current values, not the desired ones, and no follow target, so a load resumes
        /// exactly where the camera stood and not where it was heading.
        /// </summary>
        [PersistedClass]
        public class CameraSaveData
        {
            public Vector3 Rotation;
            public float ZoomDistance;
            public Vector3 LookAtPos;
        }

        [Header("Zoom")]
        public int MinZoomDistance = 8;
        /// <summary>
        /// Both zoom limits are ints, but ClampZoom converts them to float, so every zoom value
        /// stays in [8, 50] with these defaults.
        /// </summary>
        public int MaxZoomDistance = 50;
        public float InitialZoomDistance = 25f;
        public float KeyboardZoomSpeed = 20f;
        public float MouseWheelZoomSpeed = 4f;

        [Header("Pan")]
        public float KeyboardPanSpeed = 20f;
        public float MousePanSpeed = 0.05f;
        public float ScreenEdgePanSpeed = 20f;
        public float ScreenEdgeSize = 10f;

        [Header("Rotate")]
        public float KeyboardRotateSpeed = 90f;
        public float MouseRotateSpeed = 0.3f;

        [Header("Movement")]
        public float MoveSmoothing = 8f;

        public bool PanLocked { get; set; }
        public bool RotateLocked { get; set; }
        public bool ZoomLocked { get; set; }
        public bool ForceAllowZoomWithMouse { get; set; }    // Zoom with the mouse wheel even while over UI.
        /// <summary>
        /// Start reads this once and clears it, so it must be set before the component's Start
        /// runs.
        /// </summary>
        public bool ResetCameraOnStart { get; set; }
        public bool UseScreenEdgeMovement { get; set; }

        /// <summary>
        /// These give the smoothed current values, which can lag behind a target set this frame.
        /// </summary>
        public Vector3 CurrentCameraLookAtPos => mLookAtPos;
        public float CurrentZoomDistance => mZoomDistance;

        /// <summary>
        /// Euler degrees: x is pitch, y is yaw (always kept in [0, 360) by input), and z is roll.
        /// </summary>
        private Vector3 mRotation;
        private Vector3 mLookAtPos;
        /// <summary>
        /// These are the targets that Update eases toward. Everything outside the snapping methods
        /// writes only these.
        /// </summary>
        private Vector3 mDesiredLookAtPos;
        private float mZoomDistance;
        private float mDesiredZoomDistance;
        /// <summary>
        /// Awake captures the scene's pitch before anything moves the camera. SetToInitialCamera
        /// reuses it, so a reset restores the authored tilt.
        /// </summary>
        private float mInitialPitch;

        private GameObject mFollowTarget;

        /// <summary>
        /// These are Unity mouse button indices: 2 is the middle button (pan) and 1 is the right
        /// button (rotate).
        /// </summary>
        private int mPanMouseButton = 2;
        private int mRotateMouseButton = 1;
        private bool mIsMousePanning;
        private bool mIsMouseRotating;
        private Vector3 mLastMousePosition;

        private void Awake()
        {
            mInitialPitch = transform.eulerAngles.x;
        }

        public void Start()
        {
            if (ResetCameraOnStart)
            {
                ResetCameraOnStart = false;
                SetToInitialCamera();
            }
            else
            {
                // Take over from wherever the camera was put (scene, save data or a camera path).
                mRotation = transform.eulerAngles;
                // A zoom at or below zero counts as unset. The camera raycasts forward against
                // terrain up to twice MaxZoomDistance, so the look-at lands on the ground. A hit
                // at 30 gives zoom 30, a hit at 70 clamps to 50, and a miss uses 25.
                if (mZoomDistance <= 0f)
                {
                    RaycastHit hit;
                    bool seesGround = Physics.Raycast(transform.position, transform.forward, out hit, MaxZoomDistance * 2f, Utils.LayersMasks.Terrain);
                    mZoomDistance = ClampZoom(seesGround ? hit.distance : InitialZoomDistance);
                }
                mDesiredZoomDistance = mZoomDistance;
                // This puts the look-at in front of the camera at the zoom distance, so the first
                // ApplyToTransform in Update leaves the camera where it already stands.
                mLookAtPos = transform.position + transform.forward * mZoomDistance;
                mDesiredLookAtPos = mLookAtPos;
            }

            // Seeding the mouse position keeps the first frame's mouseDelta from jumping by the
            // cursor's full screen position.
            mLastMousePosition = Input.mousePosition;
        }

        public void SetToInitialCamera()
        {
            Transform initialLookAt = Services.LevelTuning != null ? Services.LevelTuning.InitialCameraLookAt : null;

            mFollowTarget = null;
            // Pitch comes from Awake, yaw from the level's marker when there is one, and roll is
            // zeroed.
            mRotation = new Vector3(mInitialPitch, initialLookAt != null ? initialLookAt.eulerAngles.y : transform.eulerAngles.y, 0f);
            mZoomDistance = ClampZoom(InitialZoomDistance);
            mDesiredZoomDistance = mZoomDistance;
            if (initialLookAt != null)
            {
                mLookAtPos = initialLookAt.position;
            }
            else
            {
                mLookAtPos = transform.position + transform.forward * mZoomDistance;
            }
            mDesiredLookAtPos = mLookAtPos;

            // This applies at once, so the reset is a jump rather than an eased move.
            ApplyToTransform();
        }

        /// <summary>
        /// Both buttons are read each frame, so a change takes effect on the next press.
        /// </summary>
        public void SetMouseInput(int panMouseButton, int rotateMouseButton)
        {
            mPanMouseButton = panMouseButton;
            mRotateMouseButton = rotateMouseButton;
        }

        public void SetLock(bool locked)
        {
            PanLocked = locked;
            RotateLocked = locked;
            ZoomLocked = locked;
        }

        public void ChangeZoom(float amount)
        {
            // A positive amount zooms out. With a desired zoom of 25, ChangeZoom(30) gives 55,
            // which clamps to 50.
            mDesiredZoomDistance = ClampZoom(mDesiredZoomDistance + amount);
        }

        public void GoToLocation(Vector3 location)
        {
            mFollowTarget = null;
            // Only the target changes, so the camera glides there. The y value is kept as given
            // and then bounded with x and z.
            mDesiredLookAtPos = ClampToLevelBounds(location);
        }

        public void FollowTarget(GameObject target)
        {
            mFollowTarget = target;
            // A null target just stops following and leaves the camera heading for its last target
            // point.
            if (target != null)
            {
                mDesiredLookAtPos = ClampToLevelBounds(target.transform.position);
            }
        }

        // Continues from where a transition camera ended, looking at lookAt.
        public void LockToCurrentLocation(Transform cameraTransform, Transform lookAt)
        {
            mFollowTarget = null;

            Vector3 cameraPos = cameraTransform.position;
            Vector3 toLookAt = lookAt != null ? lookAt.position - cameraPos : Vector3.zero;
            // The camera faces lookAt only if lookAt is more than 0.01 units away. Otherwise it
            // keeps the transition camera's own angles.
            if (toLookAt.sqrMagnitude > 0.0001f)
            {
                mRotation = Quaternion.LookRotation(toLookAt).eulerAngles;
                // Zoom is clamped, so a lookAt 60 units away gives zoom 50 and a look-at point 10
                // units short of the object, along the same line.
                mZoomDistance = ClampZoom(toLookAt.magnitude);
            }
            else
            {
                mRotation = cameraTransform.eulerAngles;
                if (mZoomDistance <= 0f)
                {
                    mZoomDistance = ClampZoom(InitialZoomDistance);
                }
            }
            // The look-at is derived from the camera's position, so ApplyToTransform puts the
            // camera exactly where the transition camera ended.
            mLookAtPos = cameraPos + Quaternion.Euler(mRotation) * Vector3.forward * mZoomDistance;
            mDesiredLookAtPos = mLookAtPos;
            mDesiredZoomDistance = mZoomDistance;

            ApplyToTransform();
        }

        public CameraSaveData GetSaveData()
        {
            CameraSaveData saveData = new CameraSaveData();
            saveData.Rotation = mRotation;
            saveData.ZoomDistance = mZoomDistance;
            saveData.LookAtPos = mLookAtPos;
            return saveData;
        }

        /// <summary>
        /// A null save is ignored and the camera stays as it is. The saved look-at is not clamped
        /// to the level bounds, but the zoom is.
        /// </summary>
        public void Load(CameraSaveData saveData)
        {
            if (saveData == null)
            {
                return;
            }

            mFollowTarget = null;
            mRotation = saveData.Rotation;
            mZoomDistance = ClampZoom(saveData.ZoomDistance);
            mDesiredZoomDistance = mZoomDistance;
            mLookAtPos = saveData.LookAtPos;
            mDesiredLookAtPos = mLookAtPos;

            ApplyToTransform();
        }

        private void Update()
        {
            // Unscaled time keeps the camera responsive when the game's time scale is slowed or
            // zero.
            float deltaTime = Time.unscaledDeltaTime;

            HandleInput(deltaTime);

            // Following runs after input, and panning clears the target, so a pan this frame ends
            // the follow instead of fighting it.
            if (mFollowTarget != null)
            {
                mDesiredLookAtPos = ClampToLevelBounds(mFollowTarget.transform.position);
            }

            // This is exponential easing: each frame closes a fraction of the remaining gap. At 8
            // and 60 fps that is about 0.133. At 0.125 s or more per frame the camera snaps.
            float lerp = Mathf.Clamp01(MoveSmoothing * deltaTime);
            mLookAtPos = Vector3.Lerp(mLookAtPos, mDesiredLookAtPos, lerp);
            mZoomDistance = Mathf.Lerp(mZoomDistance, mDesiredZoomDistance, lerp);

            ApplyToTransform();
        }

        private void HandleInput(float deltaTime)
        {
            bool isPointerOverUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            // The short-circuit matters: every later GetKey call relies on useKeyboard having
            // checked that Options is not null.
            bool useKeyboard = Input.anyKey && KeyboardInputConsumer.sKeyboardConsumeRequests <= 0 && GlobalGameData.Options != null;
            Vector3 mousePosition = Input.mousePosition;
            // The delta is updated every frame, even when no button is held, so a drag starts
            // without a jump.
            Vector3 mouseDelta = mousePosition - mLastMousePosition;
            mLastMousePosition = mousePosition;

            // Mouse drags only start outside the UI.
            if (Input.GetMouseButtonDown(mPanMouseButton) && !isPointerOverUI)
            {
                mIsMousePanning = true;
            }
            // Releasing a button always ends the drag, even when the release happens over the UI.
            if (!Input.GetMouseButton(mPanMouseButton))
            {
                mIsMousePanning = false;
            }
            if (Input.GetMouseButtonDown(mRotateMouseButton) && !isPointerOverUI)
            {
                mIsMouseRotating = true;
            }
            if (!Input.GetMouseButton(mRotateMouseButton))
            {
                mIsMouseRotating = false;
            }

            if (!RotateLocked)
            {
                float rotation = 0f;
                if (useKeyboard && GlobalGameData.Options.GetKey(HotKeyType.Keyboard_CameraRotateCW))
                {
                    // Clockwise lowers yaw at 90 degrees per second. The mouse adds 0.3 degrees
                    // per pixel, so a 100 px drag turns the camera 30 degrees.
                    rotation -= KeyboardRotateSpeed * deltaTime;
                }
                if (useKeyboard && GlobalGameData.Options.GetKey(HotKeyType.Keyboard_CameraRotateCCW))
                {
                    rotation += KeyboardRotateSpeed * deltaTime;
                }
                if (mIsMouseRotating)
                {
                    rotation += mouseDelta.x * MouseRotateSpeed;
                }

                if (rotation != 0f)
                {
                    // Mathf.Repeat wraps the yaw, so -10 becomes 350.
                    mRotation.y = Mathf.Repeat(mRotation.y + rotation, 360f);
                }
            }

            if (!PanLocked)
            {
                // x = right, y = forward, relative to the camera's heading; scaled with the zoom so it feels the same at every height.
                Vector2 pan = Vector2.zero;
                // With zoom 50 and an initial zoom of 25, pans move twice as far. Max(…, 1) keeps
                // a tiny or zero InitialZoomDistance from blowing the speed up.
                float zoomScale = mZoomDistance / Mathf.Max(InitialZoomDistance, 1f);
                if (useKeyboard)
                {
                    Vector2 keyboardPan = Vector2.zero;
                    if (GlobalGameData.Options.GetKey(HotKeyType.Keyboard_CameraPanUp))
                    {
                        keyboardPan.y += 1f;
                    }
                    if (GlobalGameData.Options.GetKey(HotKeyType.Keyboard_CameraPanDown))
                    {
                        keyboardPan.y -= 1f;
                    }
                    if (GlobalGameData.Options.GetKey(HotKeyType.Keyboard_CameraPanRight))
                    {
                        keyboardPan.x += 1f;
                    }
                    if (GlobalGameData.Options.GetKey(HotKeyType.Keyboard_CameraPanLeft))
                    {
                        keyboardPan.x -= 1f;
                    }
                    pan += keyboardPan * KeyboardPanSpeed * zoomScale * deltaTime;
                }

                if (mIsMousePanning)
                {
                    // Drag the ground along with the mouse.
                    pan -= new Vector2(mouseDelta.x, mouseDelta.y) * MousePanSpeed * zoomScale;
                }
                else if (UseScreenEdgeMovement && Input.mousePresent && Application.isFocused)
                {
                    Vector2 edgePan = Vector2.zero;
                    // The else-if makes left and bottom win on screens narrower than two edge
                    // widths.
                    if (mousePosition.x <= ScreenEdgeSize)
                    {
                        edgePan.x -= 1f;
                    }
                    else if (mousePosition.x >= Screen.width - ScreenEdgeSize)
                    {
                        edgePan.x += 1f;
                    }
                    if (mousePosition.y <= ScreenEdgeSize)
                    {
                        edgePan.y -= 1f;
                    }
                    else if (mousePosition.y >= Screen.height - ScreenEdgeSize)
                    {
                        edgePan.y += 1f;
                    }
                    pan += edgePan * ScreenEdgePanSpeed * zoomScale * deltaTime;
                }

                if (pan != Vector2.zero)
                {
                    mFollowTarget = null;
                    // Only yaw rotates the pan, so the look-at moves flat on the ground whatever
                    // the pitch.
                    Vector3 move = Quaternion.Euler(0f, mRotation.y, 0f) * new Vector3(pan.x, 0f, pan.y);
                    // The move is added to the target, not the current point, so held input runs
                    // ahead of the smoothing.
                    Vector3 newLookAt = mDesiredLookAtPos + move;
                    if (Services.Terrain != null && Services.Terrain.TerrainComp != null)
                    {
                        // The look-at rides on the terrain height when terrain exists. Otherwise
                        // it keeps the previous target height.
                        newLookAt.y = Services.Terrain.GetTerrainHeight(newLookAt);
                    }
                    mDesiredLookAtPos = ClampToLevelBounds(newLookAt);
                }
            }

            if (!ZoomLocked)
            {
                float zoom = 0f;
                if (useKeyboard && GlobalGameData.Options.GetKey(HotKeyType.Keyboard_CameraZoomIn))
                {
                    // Zooming in lowers the distance, and zooming out raises it.
                    zoom -= KeyboardZoomSpeed * deltaTime;
                }
                if (useKeyboard && GlobalGameData.Options.GetKey(HotKeyType.Keyboard_CameraZoomOut))
                {
                    zoom += KeyboardZoomSpeed * deltaTime;
                }
                // A wheel notch up (delta y = 1) at speed 4 moves the target 4 units closer. Over
                // the UI the wheel is ignored unless forced.
                if (!isPointerOverUI || ForceAllowZoomWithMouse)
                {
                    zoom -= Input.mouseScrollDelta.y * MouseWheelZoomSpeed;
                }

                if (zoom != 0f)
                {
                    // ChangeZoom clamps the target, so held zoom keys stop at the limits.
                    ChangeZoom(zoom);
                }
            }
        }

        private float ClampZoom(float zoomDistance)
        {
            return Mathf.Clamp(zoomDistance, MinZoomDistance, MaxZoomDistance);
        }

        private Vector3 ClampToLevelBounds(Vector3 lookAtPos)
        {
            if (Services.LevelTuning == null)
            {
                // Without level tuning there are no bounds and every point passes through.
                return lookAtPos;
            }

            Bounds cameraBounds = new Bounds(Services.LevelTuning.CameraBoundsCenter, Services.LevelTuning.CameraBoundsSize);
            // The box is 3D, so height is clamped too. A point inside is returned unchanged, and a
            // point outside moves to the nearest point on the box.
            return cameraBounds.ClosestPoint(lookAtPos);
        }

        private void ApplyToTransform()
        {
            Quaternion rotation = Quaternion.Euler(mRotation);
            // The camera sits zoom units behind the look-at along its view direction. At pitch 90
            // and zoom 25 it is 25 units straight above the point.
            transform.SetPositionAndRotation(mLookAtPos - rotation * Vector3.forward * mZoomDistance, rotation);
        }
    }
}
