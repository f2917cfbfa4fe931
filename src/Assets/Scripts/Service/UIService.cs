/*
 * Builds the game's UI canvases, runs the UI state machine, and routes Escape presses, selection,
 * dialogs, camera requests, debug text and screenshots. ServiceInit must run before ServiceStart:
 * init creates or finds the canvases, wires the dialog containers, the tooltip canvas and the
 * camera input options, and then either restores or resets the camera. Start then registers the
 * BaseState components under the UI canvas and enters IN_WORLD. Each frame, Update copies the
 * chosen debug message to the debug text box, counts clicks for double-click detection, ticks the
 * current state and may take a screenshot. Camera placement survives saves through the persisted
 * camera field, which OnBeforeSave fills and init reads back.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.MiniMap;
using Cinemachine;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Profiling;
using UObject = UnityEngine.Object;
using UnityEngine.Assertions;
using System;



namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class UIService : MonoBehaviour, IService, IPersistable, ISaveListener
	{
        /// <summary>
        /// Keys for the stored debug messages; Update writes only the one matching
        /// CurrentlyDisplayedDebuggerMessage to the debug text box.
        /// </summary>
        public enum DebuggerMessageType
        {
            NONE,
            MOUSE_OVER_OBJECT,
            TOOLTIP,
            OBJECT_PLACEMENT,
            RIGHT_CLICK_INTERACT,
            LEVEL_EVENT_SCHEDULER,
            MERCHANT_SCHEDULER,
        }

        /// <summary>
        /// Each value maps to a fixed intensity and duration in RequestCameraShake, and NONE does
        /// nothing.
        /// </summary>
        public enum CameraShakeType
        {
            NONE,
            SMALL,
            MEDIUM,
            LARGE,
        }

        /// <summary>
        /// IsUserInteractionLocked reports true for both AllowSelectionsOnly and LockAll.
        /// </summary>
        public enum UserInteractionStateType
        {
            AllowAll,
            AllowSelectionsOnly,
            LockAll
        }

        /// <summary>
        /// Measured in unscaled seconds from the previous click; a later click starts counting
        /// again from one.
        /// </summary>
        public float DoubleClickTimeWindowInSecs = 0.3f;
        public bool ClearDebuggerTextPerUpdate = true;

        [Header("Options")]
        public float AutoTakeScreenshotTime = -1f;     // If > 0, then it will auto. take a screenshot every X seconds.

        [Header("Prefabs")]
        public Canvas HeadlinesCanvasPrefab;
        public Canvas CanvasPrefab;
        public Canvas DebugCanvasPrefab;
        public Canvas OverlayCanvasPrefab;
        [Header("References")]
        public CameraMovement CameraMovementScript;
        public TooltipManager TooltipManager;
        /// <summary>
        /// Selects which stored debug message Update shows and, when clearing is on, empties.
        /// </summary>
        public DebuggerMessageType CurrentlyDisplayedDebuggerMessage = DebuggerMessageType.NONE;
        public Camera MiniMapCamera;
        public bool IsWallsUp { get; private set; }
        public Transform DialogContainer { get; private set; }
        public BlockingDialogContainer BlockingContainer { get; private set; }
        public DialogManager DialogManager { get; private set; }
        public InstructionDialog OverlayDialog { get; private set; }
        public EscapeMenu EscMenu { get; private set; }
        public InstructionDialog InstructionDialogInstance => DialogManager.InstructionDialog;
        public AsyncSceneLoader SceneLoader { get; set; }
        /// <summary>
        /// The setter maps true to LockAll and false to AllowAll, so reading true from
        /// AllowSelectionsOnly and writing it back turns it into LockAll.
        /// </summary>
        public bool IsUserInteractionLocked
        {
            get { return UserInteractionState != UserInteractionStateType.AllowAll; }
            set { UserInteractionState = value ? UserInteractionStateType.LockAll : UserInteractionStateType.AllowAll; }
        }
        public UserInteractionStateType UserInteractionState { get; set; }
        public Camera MainCamera { get; private set; }
        public Transform HeadlinesParent => mHeadlinesParent;
        public float UICanvasScaleFactor => mUICanvasInstance.scaleFactor;
        /// <summary>
        /// Canvas-space size used by the two UI position conversions at the end of the class.
        /// </summary>
        public Vector2 CanvasSize => mUICanvasInstance.GetComponent<RectTransform>().sizeDelta;
        public Transform CanvasTransform => mUICanvasInstance.transform;
        /// <summary>
        /// Zero means no object is selected, as OnEscButtonPressed and SetSelectedObject treat it.
        /// </summary>
        public long SelectedObjectId => mUISelectedObjectId;

        public const CursorMode kDefaultCursorMode = CursorMode.Auto;

        /// <summary>
        /// One state per StateType; when two states share a type, the first one found is kept.
        /// </summary>
        private Dictionary<StateType, BaseState> mStateMapping = new Dictionary<StateType, BaseState>();
        private Dictionary<DebuggerMessageType, string> mStoredDebuggerMessages = new Dictionary<DebuggerMessageType, string>();
        private float mLastScreenshotTime;
        private BaseState mCurrentState;
        /// <summary>
        /// Click count within the current double-click window, reset by Update when the window
        /// expires or by ConsumeDoubleClick.
        /// </summary>
        private int mClickCount = 0;
        private float mDoubleClickTimer = 0;
        private TextMeshProUGUI mDebugTextBox;
        private GameObject mTerrainLocationVisualizer;
        private Transform mHeadlinesParent;
        private List<MiniMapObject> mMiniMapObjects = new List<MiniMapObject>();

        /// <summary>
        /// Stays null when no camera data has been stored, which makes ServiceInit reset the camera
        /// instead of loading it.
        /// </summary>
        [PersistedField] private CameraMovement.CameraSaveData mCameraSaveData;
        private Canvas mDebugCanvasInstance;
        private Canvas mUICanvasInstance;
        private Canvas mOverlayCanvasInstance;
        private long mUISelectedObjectId;
        private AsyncSceneLoader mSceneLoader;

        public void ServiceInit()
        {
            IsUserInteractionLocked = false;

            // Headlines live on their own canvas, so SetUIVisible and ToggleHideUI leave them
            // shown; SetHeadlinesVisible and Debug_ToggleAllUI control it.
            mHeadlinesParent = Instantiate(HeadlinesCanvasPrefab).transform;

            // Reuses an active canvas in the scene that has the prefab's name instead of creating
            // a second one.
            GameObject existingCanvasObj = GameObject.Find(CanvasPrefab.name);
            mUICanvasInstance = existingCanvasObj == null ? Instantiate(CanvasPrefab) : existingCanvasObj.GetComponent<Canvas>();
            mDebugCanvasInstance = Instantiate(DebugCanvasPrefab);
            mOverlayCanvasInstance = Instantiate(OverlayCanvasPrefab);

            OverlayDialog = mOverlayCanvasInstance.GetComponentInChildren<InstructionDialog>();
            OverlayDialog.Close();

            // Tooltips default to the main UI canvas.
            TooltipManager.DefaultGuiCanvas = mUICanvasInstance;

            // Children are looked up by name, so renaming DialogContainer, BlockingDialogContainer
            // or MousePointDebugger in the prefab makes Find return null and the following
            // GetComponent calls throw.
            DialogContainer = mUICanvasInstance.transform.Find("DialogContainer");
            DialogManager = DialogContainer.GetComponent<DialogManager>();

            mDebugTextBox = mDebugCanvasInstance.transform.Find("MousePointDebugger").GetComponentInChildren<TextMeshProUGUI>();
            BlockingContainer = mUICanvasInstance.transform.Find("BlockingDialogContainer").GetComponent<BlockingDialogContainer>();
            EscMenu = BlockingContainer.EscMenu;
            BlockingContainer.OnInitFromUIService();

            mSceneLoader = EscMenu.SceneLoader;

            MainCamera = CameraMovementScript.GetComponent<Camera>();
            CameraMovementScript.UseScreenEdgeMovement = GlobalGameData.Options.UseCameraScreenEdgePan;
            CameraMovementScript.SetMouseInput(GlobalGameData.Options.MouseButtonPan,
                GlobalGameData.Options.MouseButtonRotate);
            // With no stored camera data the camera resets on start; otherwise the saved placement
            // is loaded.
            if (mCameraSaveData == null)
            {
                CameraMovementScript.ResetCameraOnStart = true;
            }
            else
            {
                CameraMovementScript.Load(mCameraSaveData);
            }

            IsWallsUp = true;
            // Every input field gets a KeyboardInputConsumer before any UI state runs.
            AddKeyboardInputConsumerToAllInputs();

            // Disable all debugger messages on startup.
            foreach (Transform child in mDebugCanvasInstance.transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        public void ServiceStart()
        {
            // Without includeInactive, inactive children are skipped, so a state must be active at
            // this point to be registered.
            BaseState[] states = mUICanvasInstance.GetComponentsInChildren<BaseState>();
            foreach (BaseState state in states)
            {
                if (!mStateMapping.ContainsKey(state.StateType))
                {
                    mStateMapping[state.StateType] = state;
                    // Each registered state is initialised once; a duplicate is logged and is
                    // neither registered nor initialised.
                    state.OnInitialize();
                }
                else
                {
                    Debug.LogError("UI State " + state.name + " has a duplicate state type " + state.StateType);
                }
            }

            // Throws KeyNotFoundException if no IN_WORLD state was registered.
            mCurrentState = mStateMapping[StateType.IN_WORLD];
            mCurrentState.Enter();

            // The auto-screenshot interval starts counting from service start.
            mLastScreenshotTime = Time.unscaledTime;
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also returns inactive objects, so fields in hidden panels
        /// are covered too. The component check keeps repeat calls from adding a second consumer,
        /// and legacy and TextMeshPro fields are handled separately.
        /// </summary>
        private void AddKeyboardInputConsumerToAllInputs()
        {
            // find all UI input regardless if it is active
            InputField[] inputFields = Resources.FindObjectsOfTypeAll<InputField>();
            foreach (InputField input in inputFields)
            {
                if (input.GetComponent<KeyboardInputConsumer>() == null)
                {
                    input.gameObject.AddComponent<KeyboardInputConsumer>();
                }
            }

            // find all UI tmp input regardless if it is active
            TMP_InputField[] tmpInputFields = Resources.FindObjectsOfTypeAll<TMP_InputField>();
            foreach(TMP_InputField input in tmpInputFields)
            {
                if (input.GetComponent<KeyboardInputConsumer>() == null)
                {
                    input.gameObject.AddComponent<KeyboardInputConsumer>();
                }
            }
        }
        /// <summary>
        /// Static; when no EscStack instance exists, the push is silently dropped, and
        /// RemoveFromEscStack behaves the same way.
        /// </summary>
        public static void PushEscStack(IEscStackElement element)
        {
            if (EscStack.sInstance != null)
            {
                EscStack.sInstance.Push(element);
            }
        }

        public static void RemoveFromEscStack(IEscStackElement element)
        {
            if (EscStack.sInstance != null)
            {
                EscStack.sInstance.Remove(element);
            }
        }

        /// <summary>
        /// A request for the current type does nothing, with no Exit, Enter or event. For an
        /// unregistered type, the old state is exited, an error is logged and the same state is
        /// entered again, and the delayed kUIStateChanged event still fires.
        /// </summary>
        public void TransitionToState(StateType stateType)
        {
            if (mCurrentState.StateType == stateType)
            {
                return;
            }
            mCurrentState.Exit();
            if (mStateMapping.TryGetValue(stateType, out BaseState state))
            {
                mCurrentState = state;
            }
            else
            {
                Debug.LogError("Unhandled UI state transition to " + stateType);
            }

            mCurrentState.Enter();

            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kUIStateChanged);
        }

        public BaseState GetCurrentState()
        {
            return mCurrentState;
        }

        public StateType CurrentStateType
        {
            get
            {
                return mCurrentState.StateType;
            }
        }

        /// <summary>
        /// True only for exactly two clicks; a third click within the window makes the count 3 and
        /// this returns false. Callers call ConsumeDoubleClick so that one double-click is not
        /// handled again on later frames.
        /// </summary>
        public bool IsDoubleClicking()
        {
            return mClickCount == 2;
        }

        public void ConsumeDoubleClick()
        {
            mClickCount = 0;
        }

        /// <summary>
        /// Stops all per-frame UI work while services shut down.
        /// </summary>
        private void Update()
        {
            if (Services.IsShuttingDown)
            {
                return;
            }

            // Update Debug message
            if (mStoredDebuggerMessages.TryGetValue(CurrentlyDisplayedDebuggerMessage, out string message))
            {
                mDebugTextBox.text = message;
            }

            // With clearing on, the displayed message is emptied after it is shown, so on the next
            // frame the box goes blank unless SetDebugText is called again. Other message types
            // are never cleared here.
            if (ClearDebuggerTextPerUpdate)
            {
                mStoredDebuggerMessages[CurrentlyDisplayedDebuggerMessage] = "";
            }

            // The expiry check runs before the new click is counted, and the timer is unscaled so
            // pause and time scale don't affect it. Example with a 0.3 s window: a click at 0.0 s
            // gives count 1, and a click at 0.2 s gives count 2. A second click at 0.4 s instead
            // resets the count to 0 and then counts 1.
            mDoubleClickTimer += Time.unscaledDeltaTime;
            if (mDoubleClickTimer > DoubleClickTimeWindowInSecs)
            {
                mClickCount = 0;
            }

            if (Input.GetMouseButtonDown(0))
            {
                mClickCount++;
                mDoubleClickTimer = 0f;
            }

            if (mCurrentState != null)
            {
                mCurrentState.OnUpdate();
            }

            // Just automatically save a screenshot every X seconds.
            if (AutoTakeScreenshotTime > 0f && (Time.unscaledTime - mLastScreenshotTime) > AutoTakeScreenshotTime)
            {
                SaveScreenShot();
                mLastScreenshotTime = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Handles one thing per press, in priority order: the top Esc stack element, then selected
        /// characters, then the selected object, then the escape menu. Requires EscStack.sInstance
        /// to exist.
        /// </summary>
        public void OnEscButtonPressed()
        {
            IEscStackElement top = EscStack.sInstance.GetTop();
            if (top != null)
            {
                top.OnEsc();
                return;
            }
            if (Services.CharacterManager.HasAnyCharacterSelected())
            {
                Services.CharacterManager.ClearSelectedList();
            }
            else if (mUISelectedObjectId != 0)
            {
                SetSelectedObject(0);
                // Also drops the EventSystem's focused UI element along with the object selection.
                EventSystem.current.SetSelectedGameObject(null);
            }
            else
            {
                EscMenu.ToggleMenu();
            }
        }

        
        /// <summary>
        /// Fires kBuildingWallsUpChanged on every call, even when the value is unchanged.
        /// </summary>
        public void SetWallsUp(bool isChecked)
        {
            IsWallsUp = isChecked;

            Services.EventsManager.TriggerEvent(GlobalEventType.kBuildingWallsUpChanged, null);
        }

        public void ShowItemDialog(SelectItemDialog.IController controller)
        {
            DialogManager.ShowItemDialog(controller);
        }

        public void ShowWideItemDialog(SelectItemDialog.IController controller)
        {
            DialogManager.ShowWideItemDialog(controller);
        }

        public void ShowCharacterDialog(SelectItemDialog.IController controller)
        {
            DialogManager.ShowCharacterDialog(controller);
        }

        /// <summary>
        /// A null character is ignored and no dialog opens.
        /// </summary>
        public void ShowLevelUpDialog(CharacterDescriptionComponent character)
        {
            if (character != null)
            {
                DialogManager.ShowLevelUpDialog(character);
            }
        }

        public void ShowBuySellDialog(SelectItemDialog.IController buyController, SelectItemDialog.IController sellController)
        {
            DialogManager.ShowBuySellDialog(buyController, sellController);
        }

        /// <summary>
        /// Passes DialogManager's result straight through; isUIBlocking is forwarded unchanged.
        /// </summary>
        public bool ShowConfirmDialog(ConfirmDialog.IController controller, bool isUIBlocking = false)
        {
            return DialogManager.ShowConfirmDialog(controller, isUIBlocking);
        }

        public bool ShowInputDialog(InputDialog.InputController controller, bool isUIBlocking = false)
        {
            return DialogManager.ShowInputDialog(controller, isUIBlocking);
        }

        /// <summary>
        /// Each entry ends with a TextMeshPro &lt;br&gt; line break. Example: append "a", then
        /// append "b" gives "a&lt;br&gt;b&lt;br&gt;", and a later non-append call with "c" gives
        /// "c&lt;br&gt;".
        /// </summary>
        public void SetDebugText(DebuggerMessageType messageType, string str, bool append = false)
        {
            if (!mStoredDebuggerMessages.TryGetValue(messageType, out string result))
            {
                result = "";
            }

            if (append)
            {
                result = result + str + "<br>";
            }
            else
            {
                result = str + "<br>";
            }

            mStoredDebuggerMessages[messageType] = result;
        }
        
        public void RequestCameraZoomToTarget(GameObject target)
        {
            CameraMovementScript.GoToLocation(target.transform.position);
        }

        public void RequestCameraFollowTarget(GameObject target)
        {
            CameraMovementScript.FollowTarget(target);
        }

        /// <summary>
        /// Intensity and duration rise with size: SMALL is 0.1 and 0.3, MEDIUM is 0.2 and 0.4,
        /// LARGE is 0.25 and 0.5, all with dampening 1.
        /// </summary>
        public void RequestCameraShake(CameraShakeType shakeType)
        {
            switch (shakeType)
            {
                case CameraShakeType.NONE:
                    break;
                case CameraShakeType.SMALL:
                    RequestCameraShake(0.1f, 0.3f, 1f);
                    break;
                case CameraShakeType.MEDIUM:
                    RequestCameraShake(0.2f, 0.4f, 1f);
                    break;
                case CameraShakeType.LARGE:
                    RequestCameraShake(0.25f, 0.5f, 1f);
                    break;
                default:
                    Debug.LogWarning("Unknown camera shake type " + shakeType);
                    break;
            }
        }

        private void RequestCameraShake(float shakeIntensity, float shakeDuration, float dampening)
        {
            // Requires a CameraShake component on the camera movement object, fetched on each
            // call.
            CameraShake shake = CameraMovementScript.GetComponent<CameraShake>();
            shake.Shake(shakeIntensity, shakeDuration, dampening);
        }

        /// <summary>
        /// Flips only the main UI canvas; headlines and overlay are unaffected.
        /// </summary>
        public void ToggleHideUI()
        {
            mUICanvasInstance.enabled = !mUICanvasInstance.enabled;
        }

        /// <summary>
        /// Toggles base & overlay UI
        /// </summary>
        /// <returns>True if UI is... UI, false for None-UI</returns>
        public bool Debug_ToggleAllUI()
        {
            // The new state comes from the main canvas alone and is applied to all three, so
            // canvases that were out of step end up matching.
            bool isEnabled = !mUICanvasInstance.enabled;
            mUICanvasInstance.enabled = isEnabled;
            mHeadlinesParent.gameObject.SetActive(isEnabled);
            mOverlayCanvasInstance.enabled = isEnabled;
            return isEnabled;
        }

        public void SetUIVisible(bool isVisible)
        {
            mUICanvasInstance.enabled = isVisible;
        }

        public void SetHeadlinesVisible(bool isVisible)
        {
            mHeadlinesParent.gameObject.SetActive(isVisible);
        }

        public bool IsUIVisible {
            get { return mUICanvasInstance.enabled; }
        }

        /// <summary>
        /// Writes a PNG into a screenshots folder under persistentDataPath; CreateDirectory does
        /// nothing if the folder exists. The hour has no leading zero, so 9:05:07 gives "90507",
        /// and two shots in the same second share one file name.
        /// </summary>
        public void SaveScreenShot()
        {
            var dir = Application.persistentDataPath + "/screenshots";
            System.IO.Directory.CreateDirectory(dir);

            var path = dir + "/screenshot_" + System.DateTime.Now.ToString("yyyy_MM_dd_Hmmss") + ".png";
            ScreenCapture.CaptureScreenshot(path);
            Debug.Log("Captured screen shot " + path);
        }

        /// <summary>
        /// Snapshots the camera into the persisted field just before saving.
        /// </summary>
        public void OnBeforeSave()
        {
            mCameraSaveData = CameraMovementScript.GetSaveData();
        }

        /// <summary>
        /// Returns true and raises kSelectedFocusCharacterChanged only when the id changes; passing
        /// 0 clears the selection.
        /// </summary>
        public bool SetSelectedObject(long objId)
        {
            if (mUISelectedObjectId != objId)
            {
                mUISelectedObjectId = objId;
                Services.EventsManager.TriggerEvent(GlobalEventType.kSelectedFocusCharacterChanged, null);
                return true;
            }
            return false;
        }
        
        public bool IsSelectedObject(long objId)
        {
            return mUISelectedObjectId == objId;
        }

        /// <summary>
        /// Resolves the stored id through ObjectManager on each call.
        /// </summary>
        public GameObject GetSelectedObject()
        {
            return Services.ObjectManager.GetObject(mUISelectedObjectId);
        }

        public void DefaultLevelUpFunction(CharacterDescriptionComponent desc)
        {
            desc.GetComponent<ProfessionComponent>().ApplyLevelUps();
        }


        #region MiniMap

        /// <summary>
        /// Duplicate registrations are ignored.
        /// </summary>
        public void AddMiniMapObject(MiniMapObject obj)
        {
            if (!mMiniMapObjects.Contains(obj))
            {
                mMiniMapObjects.Add(obj);
            }
        }

        public void RemoveMiniMapObject(MiniMapObject obj)
        {
            mMiniMapObjects.Remove(obj);
        }

        /// <summary>
        /// Returns the list itself rather than a copy, so adding or removing while a caller
        /// enumerates it throws InvalidOperationException.
        /// </summary>
        public IEnumerable<MiniMapObject> GetMiniMapObjects()
        {
            return mMiniMapObjects;
        }
        #endregion

        /// <summary>
        /// Sends the analytics event first, then opens a UI-blocking confirm dialog.
        /// </summary>
        public void TriggerGameOver(string description, string analyticsReason)
        {
            Services.Analytics.SendEvent(AnalyticsService.Event.kLevelGameOver, analyticsReason);
            ShowConfirmDialog(new GameOverDialog(description), true);
        }

        /// <summary>
        /// Game-over confirm dialog: accept restarts the level and cancel returns to the main menu,
        /// both through the escape menu. Constructing it raises the gameplay pause request count.
        /// </summary>
        private class GameOverDialog : UI.Widgets.Dialog.ConfirmDialog.IController
        {
            string mDescription;

            public GameOverDialog(string description)
            {
                Services.DateTime.IncGameplayPauseRequest();
                mDescription = description;
            }

            public string GetAcceptButtonText(string defaultText)
            {
                return Localization.LocalizeString(GlobalGameData.Tuning.GameOverRestartButton);
            }

            public string GetCancelButtonText(string defaultText)
            {
                return Localization.LocalizeString(GlobalGameData.Tuning.GameOverReturnToMainMenu);
            }

            public string GetDescription()
            {
                return mDescription;
            }

            public string GetTitle()
            {
                return Localization.LocalizeString(GlobalGameData.Tuning.GameOver);
            }

            public void OnOptionButtonClicked(UI.Widgets.Dialog.ConfirmDialog dialog, bool accepted)
            {
                if (accepted)
                {
                    Services.UI.EscMenu.RestartLevelFromGameOver();
                }
                else
                {
                    Services.UI.EscMenu.OnReturnToMainMenu();
                }
            }
        }

        #region Headlines
        /// <summary>
        /// Takes an instance from the object pool and reparents it under the headlines canvas; give
        /// it back with ReturnHeadline rather than destroying it.
        /// </summary>
        public GameObject GetHeadline(GameObject prefab)
        {
            GameObject headline = Services.ObjectManager.GetOrCreatePropFromPool(prefab);
            headline.transform.SetParent(mHeadlinesParent);

            return headline;
        }

        public void ReturnHeadline(GameObject headline)
        {
            Services.ObjectManager.ReturnObjectToPool(headline);
        }

        #endregion


        /// <summary>
        /// Converts the viewport position (0 to 1) into canvas units centred on the middle.
        /// Example: viewport (0.75, 0.5) on a 1920x1080 canvas gives (480, 0).
        /// </summary>
        public Vector2 GetUILocationOfGameObject(Transform trans)
        {
            Vector3 normalizedScreenPos = MainCamera.WorldToViewportPoint(trans.position);
            Vector2 screenSize = Services.UI.CanvasSize;
            Vector2 result = new Vector2((normalizedScreenPos.x - .5f) * screenSize.x, (normalizedScreenPos.y - .5f) * screenSize.y);

            return result;
        }

        /// <summary>
        /// Same centring as GetUILocationOfGameObject, but it starts from screen pixels; a screen
        /// point at the exact centre maps to (0, 0).
        /// </summary>
        public Vector2 GetUIPositionFromScreenPos(Vector3 screenPos)
        {
            Vector3 normalizedPos = Services.UI.MainCamera.ScreenToViewportPoint(screenPos);
            Vector2 screenSize = Services.UI.CanvasSize;
            Vector2 result = new Vector2((normalizedPos.x - .5f) * screenSize.x, (normalizedPos.y - .5f) * screenSize.y);
            return result;
        }
    }
}
