/*
 * Runs the build mode of the UI state machine. While no ObjectPlacer is active, each update checks
 * what the pointer is over, so that a sellable decoration can be moved or sold and an unstarted
 * construction can be cancelled by holding a key. While a placer is active, each update passes
 * mouse input to it and finalizes the placement when the select button is released after a
 * successful start. StartObjectPlacement and StopPlacing bracket each placer's life: they show or
 * hide the grid projector and the instruction dialog, and they raise kBuildPlacerChanged. OnEnter
 * and OnExit hide and restore UI items, push and pop the Esc stack, and optionally add or remove a
 * gameplay pause request.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.StateMachine
{
    public class InBuildState : BaseState, IEscStackElement, IGlobalEventHandler
    {
        /// <summary>
        /// The values are cast to int and used as tab indices on BuildButtonTabGroup, so their
        /// order matters; OnExit opens Unknown (0).
        /// </summary>
        public enum BuildCategory
        {
            Unknown,
            Building,
            Infrastructure,
            Decoration
        }

        [Header("References")]
        public GameObject GridProjectorPrefab = null;
        public BuildPanel BuildPanelPrefab = null;
        public float GridProjectorYPosOffset = 0.1f;
        public ParticleSystem DustCloudPrefab = null;
        public TownStatusPanel TownStatus = null;
        public TabGroup BuildButtonTabGroup = null;
        public GameObject NewItemsAvailable = null;
        public TooltipTrigger InBuildObjectTooltip = null;
        public Texture2D MouseCursorPlaceable = null;
        public Texture2D MouseCursorNotPlaceable = null;
        public GameObject[] UIItemsHiddenInBuildMode = null;
        public LocalizedString MoveSellTooltip = null;
        public LocalizedString SellConfirmTitle = null;
        public LocalizedString SellConfirmDescription = null;
        public LocalizedString CancelTooltip = null;
        public ParticleSystem SellParticles = null;
        public Texture2D MouseCursorMoveable = null;
        /// <summary>
        /// Distance ahead of the camera, measured on the horizontal plane, at which the grid
        /// projector is centred.
        /// </summary>
        public float BuildStateGridOffset = 32f;

        [Header("Move/Sell Items")]
        public float RaycastDistance = 400f;
        /// <summary>
        /// Used only as an argument to the sell confirmation text.
        /// </summary>
        public int GoldPerDeco = 1;
        /// <summary>
        /// Seconds of unscaled time that the select or cancel key must be held on the same object
        /// before a move, sell or cancel happens.
        /// </summary>
        public float HoldTimeForMoveSell = 0.5f;

        [Header("Audio")]
        public AudioClip SoundSuccessfullyPlaced = null;
        public AudioClip SoundFailedPlacement = null;

        [Header("Options")]
        public bool PauseOnEnter = false;

        private ObjectPlacer mObjectPlacer = null;
        private GameObject mGridProjector = null;
        /// <summary>
        /// Set once TryStartPlacementHere succeeds during a press. While it is set, releasing the
        /// button finalizes the placement instead of starting a new one.
        /// </summary>
        private bool mHadLeftMouseButtonFirstDown = false;
        /// <summary>
        /// Limits the failed-placement sound to once per press; it is cleared when the pointer is
        /// over UI or the button is up.
        /// </summary>
        private bool mPlayedErrorSound = false;
        private BuildPanel mBuildPanelInstance = null;
        private bool[] mPanelStateOnEnter = null;
        private float mRightButtonDownStartTime = 0;
        private Vector3 mRightButtonDownPosition = new Vector3();
        /// <summary>
        /// Instance ID of the movable or cancellable object under the pointer when a key went down.
        /// Hold actions run only if the pointer is still on that object, and 0 means none.
        /// </summary>
        private int mMouseHitInstanceId = 0;
        /// <summary>
        /// Instance ID of the object the tooltip currently shows, with 0 meaning no tooltip;
        /// StartTooltip uses it to avoid restarting the same hover.
        /// </summary>
        private int mTooltipInstanceId = 0;
        private float mLeftButtonDownStartTime = 0;

        public override StateType StateType
        {
            get
            {
                return StateType.IN_BUILD;
            }
        }

        /// <summary>
        /// Creates the grid projector and build panel once, both hidden until needed.
        /// </summary>
        public override void OnInitialize()
        {
            mGridProjector = Instantiate(GridProjectorPrefab);
            mGridProjector.SetActive(false);

            mBuildPanelInstance = Instantiate(BuildPanelPrefab, Services.UI.DialogContainer);
            mBuildPanelInstance.ClosePanel();
            NewItemsAvailable.SetActive(false);
            // Subscribes to kNewTownAbilitiesDetected so that OnEvent can refresh the new-items
            // indicator.
            Services.EventsManager.AddListener(GlobalEventType.kNewTownAbilitiesDetected, gameObject);
        }

        protected override void OnEnter()
        {
            mBuildPanelInstance.ShowPanel();
            UIService.PushEscStack(this);
            BuildButtonTabGroup.OpenTab((int)BuildCategory.Building);
            foreach (GameObject go in UIItemsHiddenInBuildMode)
            {
                go.SetActive(false);
            }

            if (PauseOnEnter)
            {
                Services.DateTime.IncGameplayPauseRequest();
            }
        }

        /// <summary>
        /// Clears the tooltip before StopPlacing(true), which cancels any unfinished placement, so
        /// no highlight or custom cursor is left behind after the state is left.
        /// </summary>
        protected override void OnExit()
        {
            StartTooltip(null);
            mBuildPanelInstance.ClosePanel();
            StopPlacing(true);
            UIService.RemoveFromEscStack(this);
            foreach (GameObject go in UIItemsHiddenInBuildMode)
            {
                go.SetActive(true);
            }
            BuildButtonTabGroup.OpenTab((int)BuildCategory.Unknown);

            if (PauseOnEnter)
            {
                Services.DateTime.DecGameplayPauseRequest();
            }
        }

        /// <summary>
        /// Returns false and stays in build mode while the active placer is not cancellable.
        /// Otherwise it cancels the placement and returns to IN_WORLD.
        /// </summary>
        public bool OnEsc()
        {
            if (mObjectPlacer != null && !mObjectPlacer.Cancellable)
            {
                return false;
            }

            StopPlacing(true);
            Services.UI.TransitionToState(StateType.IN_WORLD);
            return true;
        }

        /// <summary>
        /// Leaving goes through OnEsc, so a non-cancellable placement also blocks the button; its
        /// return value is ignored.
        /// </summary>
        public void ToggleBuildStateFromButton()
        {
            if (Services.UI.CurrentStateType == StateType.IN_BUILD)
            {
                OnEsc();
            }
            else
            {
                Services.UI.TransitionToState(StateType.IN_BUILD);
            }
        }

        /// <summary>
        /// Only one placer is active at a time: a previous one is cancelled before the new one
        /// begins. The result is always true.
        /// </summary>
        public bool StartObjectPlacement(ObjectPlacer placer)
        {
            if (mObjectPlacer != null)
            {
                mObjectPlacer.CancelPlacement();
                mObjectPlacer = null;
            }

            mObjectPlacer = placer;
            mObjectPlacer.BeginPlacement();
            // Resets press, hover and error-sound tracking so that input from before this placer
            // began does not carry over.
            mHadLeftMouseButtonFirstDown = false;
            mMouseHitInstanceId = 0;
            StartTooltip(null);
            mPlayedErrorSound = false;
            mGridProjector.SetActive(true);

            Services.UI.InstructionDialogInstance.SetData(mObjectPlacer);
            Services.UI.InstructionDialogInstance.Show();
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kBuildPlacerChanged);

            return true;
        }

        /// <summary>
        /// isCancel is false after a successful FinalizePlacement, so the placer is only dropped
        /// and the panel is not told about a cancel. The cursor reset, dialog close and flag reset
        /// run even when no placer was active.
        /// </summary>
        public void StopPlacing(bool isCancel)
        {
            if (mObjectPlacer != null)
            {
                if (isCancel)
                {
                    mObjectPlacer.CancelPlacement();
                }
                mObjectPlacer = null;
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kBuildPlacerChanged);

                mGridProjector.SetActive(false);

                if (mBuildPanelInstance != null && isCancel)
                {
                    mBuildPanelInstance.OnPlacementCanceled();
                }
            }

            MouseExit();
            Services.UI.InstructionDialogInstance.Close();
            mHadLeftMouseButtonFirstDown = false;
        }

        public CatalogInfo GetPlacingCatalog()
        {
            if (mObjectPlacer != null)
            {
                return mObjectPlacer.PlaceableCatalog;
            }
            return null;
        }

        public bool IsTryingToPlaceObject
        {
            get
            {
                return mObjectPlacer != null;
            }
        }

        public BuildPanel GetBuildPanel()
        {
            return mBuildPanelInstance;
        }


        /*
         * 
         * Keyboard Handling
         * 
         */
        private void RotateLeft()
        {
            // Rotate(1) turns left and Rotate(-1) turns right; both do nothing if the placer
            // forbids user rotation.
            if (mObjectPlacer != null && mObjectPlacer.AllowUserRotation)
            {
                mObjectPlacer.Rotate(1);
            }
        }

        private void RotateRight()
        {
            if (mObjectPlacer != null && mObjectPlacer.AllowUserRotation)
            {
                mObjectPlacer.Rotate(-1);
            }
        }

        /*
         * 
         *  Mouse Handling
         * 
         */
        private bool IsMoveableObject(GameObject mouseover)
        {
            // An object counts as movable only if it has a sellable DecorationComponent and, where
            // it has a ReferenceListComponent, that list reports it is not in use.
            var decorationComponent = mouseover.GetComponent<DecorationComponent>();
            if (decorationComponent == null || !decorationComponent.IsSellable)
            {
                return false;
            }

            var referenceListComponent = mouseover.GetComponent<ReferenceListComponent>();
            if (referenceListComponent != null && referenceListComponent.IsInUse())
            {
                return false;
            }

            return true;
        }

        private bool IsCancellableConstruction(GameObject mouseover)
        {
            var constructable = mouseover.GetComponent<IConstructableObject>();
            if (constructable == null)
            {
                return false;
            }

            // Only constructions with zero or less progress can be cancelled; anything already
            // started is excluded.
            return constructable.CanBeConstructed && constructable.PercentageCompleted <= 0;
        }

        public void MouseExit()
        {
            Services.HighlightService.RemoveHighlight();
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        private void MouseOver(GameObject hitObject)
        {
            Services.HighlightService.SetHighlighted(hitObject);
            Cursor.SetCursor(MouseCursorMoveable, Vector2.zero, CursorMode.Auto);
        }

        /// <summary>
        /// A null target ends the hover only if a tooltip was showing. A target that is already
        /// shown returns early, so hovering one object every frame does not restart the tooltip.
        /// </summary>
        private void StartTooltip(GameObject moveable, LocalizedString locKey = null)
        {
            TooltipTrigger tt = InBuildObjectTooltip;

            if (moveable == null)
            {
                if (mTooltipInstanceId != 0)
                {
                    tt.StopHover();
                    mTooltipInstanceId = 0;
                    MouseExit();
                }

                return;
            }

            int iid = moveable.GetInstanceID();
            if (mTooltipInstanceId == iid)
            {
                return;
            }
            mTooltipInstanceId = iid;
            MouseOver(moveable);

            tt.SetText("TitleText", Localization.GetName(moveable, true));
            tt.SetText("BodyText", Localization.LocalizeString(locKey, moveable));
            tt.StartHover();
        }

        /// <summary>
        /// Confirm-dialog callback. A catalog price of 0 or below cancels the sale, while an object
        /// with no catalog entry is treated as price 1 and is sold.
        /// </summary>
        public void OnSell(GameObject target, bool accepted)
        {
            if (target != null & accepted)
            {
                CatalogInfo info = Services.Catalog.GetCatalog(target);
                if ((info != null ? info.SellPricePerUnit : 1) <= 0)
                {
                    return;
                }

                // The position is read before SellOrDestroyItem, so the particles can still spawn
                // where the object stood.
                Vector3 position = target.transform.position;
                SellTargetAbility.SellOrDestroyItem(target);
                if (SellParticles != null)
                {
                    Instantiate(SellParticles, position, Quaternion.identity, null);
                }
                GlobalGameData.Instance.PlayUISound(GlobalGameData.Tuning.ShopSuccessSound);
            }
        }

        /// <summary>
        /// Runs each frame while nothing is being placed. A raycast picks the world object under
        /// the pointer; a pointer over UI or empty space clears the tooltip.
        /// </summary>
        private void CheckIfMoveOrSellObject()
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                StartTooltip(null);
                return;
            }

            Camera cam = Services.UI.MainCamera;
            RaycastHit hitInfo;
            if (!Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hitInfo, RaycastDistance, Utils.LayersMasks.GameObject | Utils.LayersMasks.Building))
            {
                StartTooltip(null);
                return;
            }

            GameObject hitObject = hitInfo.collider.gameObject;

            bool bIsStart = GlobalGameData.Options.GetKeyDown(HotKeyType.Mouse_GameplaySelect);
            bool bIsHold = GlobalGameData.Options.GetKey(HotKeyType.Mouse_GameplaySelect);
            bool bIsCancelStart = GlobalGameData.Options.GetKeyDown(HotKeyType.BuildCancelConstruction);
            bool bIsCancelHold = GlobalGameData.Options.GetKey(HotKeyType.BuildCancelConstruction);
            bool bHoverMoveable = false;
            bool bHoverCancellableConstruction = false;
            if (hitObject != null)
            {
                bHoverMoveable = IsMoveableObject(hitObject);
                bHoverCancellableConstruction = IsCancellableConstruction(hitObject);
                if (bHoverMoveable)
                {
                    StartTooltip(hitObject, MoveSellTooltip);
                }
                else if (bHoverCancellableConstruction)
                {
                    StartTooltip(hitObject, CancelTooltip);
                }
                else
                {
                    StartTooltip(null);
                }
            }
            else
            {
                StartTooltip(null);
            }

            // On key down, the hovered object's ID and the press time are stored. The select and
            // cancel keys keep separate start times, and the cancel key also keeps the press
            // position.
            if (bIsCancelStart || bIsStart)
            {
                if (bHoverMoveable || bHoverCancellableConstruction)
                {
                    mMouseHitInstanceId = hitObject.GetInstanceID();
                }

                if (bIsCancelStart)
                {
                    mRightButtonDownStartTime = Time.unscaledTime;
                    mRightButtonDownPosition = Input.mousePosition;
                }

                if (bIsStart)
                {
                    mLeftButtonDownStartTime = Time.unscaledTime;
                }
            }

            // The cancel key is checked first, so holding both keys acts as a cancel hold. Example
            // with HoldTimeForMoveSell 0.5: pressing at 10.0 and still holding the key on the same
            // object at 10.5 triggers the action.
            if (bIsCancelHold)
            {
                float holdTime = Time.unscaledTime - mRightButtonDownStartTime;
                if (hitObject.GetInstanceID() == mMouseHitInstanceId && holdTime >= HoldTimeForMoveSell)
                {
                    // A cancellable construction is destroyed at once with no dialog. A movable
                    // decoration instead opens a sell confirmation whose answer arrives in OnSell.
                    if (bHoverCancellableConstruction)
                    {
                        Utils.DestroyObjectSafe(hitObject);
                        return;
                    }

                    Services.UI.ShowConfirmDialog(new GenericConfirmDialogController(
                        hitObject,
                        Localization.LocalizeString(SellConfirmTitle, hitObject),
                        Localization.LocalizeString(SellConfirmDescription, hitObject, GoldPerDeco),
                        OnSell));
                    return;
                }
            }
            else if (bIsHold)
            {
                // Holding select on the same movable decoration past the threshold turns it into a
                // DecorationPlacer placement. StartObjectPlacement then resets the stored hit ID,
                // so this fires once per hold.
                float holdTime = Time.unscaledTime - mLeftButtonDownStartTime;
                if (hitObject.GetInstanceID() == mMouseHitInstanceId && holdTime >= HoldTimeForMoveSell && bHoverMoveable)
                {
                    // The object's reference list is reset before it is picked up.
                    var refList = hitObject.GetComponent<ReferenceListComponent>();
                    if (refList != null)
                    {
                        refList.OnReset();
                    }
                    StartObjectPlacement(new DecorationPlacer(hitObject));
                }
            }
        }

        /// <summary>
        /// With no placer, the frame goes to move/sell detection. Otherwise it moves through four
        /// cases in order: pointer over UI, select held, select released after a successful start,
        /// and idle.
        /// </summary>
        public override void OnUpdate()
        {
            if (mObjectPlacer == null)
            {
                CheckIfMoveOrSellObject();
                return;
            }

            bool bIsHoveringUI = EventSystem.current.IsPointerOverGameObject();
            bool bHoldingLeftClick = GlobalGameData.Options.GetKey(HotKeyType.Mouse_GameplaySelect);

            // Over UI, the placer keeps updating but no placement starts, and the error sound is
            // re-armed.
            if (bIsHoveringUI)
            {
                mObjectPlacer.Update();
                mPlayedErrorSound = false;
            }
            else if (bHoldingLeftClick)
            {
                // The placement starts once per press. If it fails, the error sound plays once and
                // TryStartPlacementHere is tried again on later frames of the same hold.
                if (!mHadLeftMouseButtonFirstDown)
                {
                    if (mObjectPlacer.TryStartPlacementHere())
                    {
                        mHadLeftMouseButtonFirstDown = true;
                    }
                    else if (!mPlayedErrorSound)
                    {
                        mPlayedErrorSound = true;
                        GlobalGameData.Instance.PlayUISound(SoundFailedPlacement);
                    }
                }
                mObjectPlacer.Update();

                // Use Our Custom Cursor
                Cursor.SetCursor(mObjectPlacer.IsCurrentPlacementValid ? MouseCursorPlaceable : MouseCursorNotPlaceable, Vector2.zero, CursorMode.Auto);
            }
            else if (mHadLeftMouseButtonFirstDown)
            {
                // Release after a successful start. FinalizePlacement returns the placed object,
                // or null if the placement fails.
                GameObject instance = mObjectPlacer.FinalizePlacement();
                if (instance != null)
                {
                    mObjectPlacer.PlayPlacementVisualsAndSound(instance, DustCloudPrefab, SoundSuccessfullyPlaced);
                    // StopPlacing(false) drops the placer without cancelling it. After this the
                    // placer is null, so the rotation calls below do nothing this frame.
                    StopPlacing(false);

                    mBuildPanelInstance.OnPlacementFinalized(instance);
                    Services.EventsManager.TriggerEvent(GlobalEventType.kObjectPlaced, new Service.Events.ObjectIdEventData(instance.GetObjectId()));
                }
                else
                {
                    // On failure the placer stays active and the flags reset, so the next press
                    // can try again.
                    GlobalGameData.Instance.PlayUISound(SoundFailedPlacement);
                    mHadLeftMouseButtonFirstDown = false;
                    mPlayedErrorSound = false;
                }
            }
            else
            {
                mPlayedErrorSound = false;
                mObjectPlacer.Update();

                // Use Our Custom Cursor
                Cursor.SetCursor(mObjectPlacer.IsCurrentPlacementValid ? MouseCursorPlaceable : MouseCursorNotPlaceable, Vector2.zero, CursorMode.Auto);
            }

            // Handle keyboard navigation for rotation here now!
            if (GlobalGameData.Options.GetKeyDown(HotKeyType.BuildRotateLeft))
            {
                RotateLeft();
            }
            else if (GlobalGameData.Options.GetKeyDown(HotKeyType.BuildRotateRight))
            {
                RotateRight();
            }


            // Update grid projector translation
            Vector3 cameraPos = Services.UI.CameraMovementScript.transform.position;
            Vector3 cameraForward = Services.UI.CameraMovementScript.transform.forward;
            // Zeroing y keeps the offset on the ground plane, so the tilt of the camera does not
            // change how far ahead the grid sits.
            cameraForward.y = 0;
            cameraForward.Normalize();
            cameraPos = cameraPos + cameraForward * BuildStateGridOffset;

            RaycastHit info;
            if (Physics.Raycast(cameraPos, Vector3.down, out info, 100, Utils.LayersMasks.Terrain))
            {
                // x and z snap to even values: x 5.3 gives 5.3/2 = 2.65, which rounds to 3 and
                // becomes 6. The height is the terrain hit point rounded, plus
                // GridProjectorYPosOffset.
                Vector3 gridPos = new Vector3(Mathf.RoundToInt(cameraPos.x / 2) * 2, Mathf.RoundToInt(info.point.y) + GridProjectorYPosOffset, Mathf.RoundToInt(cameraPos.z / 2) * 2);

                mGridProjector.transform.position = gridPos;
            }
        }

        /// <summary>
        /// Ignores the event type and shows the indicator whenever the town reports one or more new
        /// abilities.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            NewItemsAvailable.SetActive(Services.Town.NewAbilityCount > 0);
        }

        /// <summary>
        /// False when nothing is being placed; otherwise the active placer decides.
        /// </summary>
        public bool ShouldShowCliffVisuals()
        {
            if (mObjectPlacer == null)
            {
                return false;
            }
            return mObjectPlacer.ShowCliffVisuals;
        }

        // Called during various times to draw the white gizmos wireframes in the editor, only run in unity editor
        private void OnDrawGizmos()
        {
            if (mObjectPlacer != null)
            {
                mObjectPlacer.OnDrawGizmos();
            }
        }

        protected override void OnSelectClickDetected() { }
        /// <summary>
        /// A right-click interaction is passed to the active placer; without one it is ignored.
        /// </summary>
        protected override void OnInteractClickDetected()
        {
            if (mObjectPlacer != null)
            {
                mObjectPlacer.OnRightClickInteract();
            }
        }
    }
}
