/*
 * Teaches camera control in three sections, rotate, zoom and pan, unlocking one control at a time.
 * SetUp pauses gameplay and hides the UI. The camera state at the start of each section is saved
 * when the dialog animation completes, and CanAdvance compares the live camera against it, moving
 * on once the change passes a threshold. TearDown releases the pause request and the forced mouse
 * zoom.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.UI.Widgets;
using UnityEngine.UI;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Tutorial
{
    public class Tutorial_Camera : TutorialStep
    {
        private enum Section
        {
            None = -1,
            Rotate = 0,
            Zoom = 1,
            Pan = 2,
            Complete = 3,
        }
        private Section mCurrentSection = Section.None;
        public int AngleToAdvance = 40;
        public int ZoomToAdvance = 6;
        public int MoveSquaredToAdvance = 30;
        /// <summary>
        /// Baseline for the current section; only OnDialogAnimationComplete refreshes it.
        /// </summary>
        private CameraMovement.CameraSaveData mSectionStartCameraData;

        public override void SetUp(TutorialManager manager)
        {
            base.SetUp(manager);
            // Paired with DecGameplayPauseRequest in TearDown so the pause count stays balanced.
            Services.DateTime.IncGameplayPauseRequest();
            OnStartSection(manager, Section.Rotate);
            Services.UI.SetUIVisible(false);
        }

        public override void TearDown(TutorialManager manager)
        {
            base.TearDown(manager);
            Services.DateTime.DecGameplayPauseRequest();
            Services.UI.CameraMovementScript.ForceAllowZoomWithMouse = false;
        }

        private void OnStartSection(TutorialManager manager, Section section)
        {
            mCurrentSection = section;
            CameraMovement camera = Services.UI.CameraMovementScript;
            // Section values match dialog page indices, including Complete.
            manager.Dialog.ForceChangePage((int)section);
            switch (section)
            {
                case Section.Rotate:
                    // Rotate locks zoom and pan; each later section unlocks one more control
                    // without relocking the earlier ones.
                    camera.ZoomLocked = true;
                    camera.PanLocked = true;
                    camera.RotateLocked = false;
                    break;
                case Section.Zoom:
                    camera.ZoomLocked = false;
                    camera.ForceAllowZoomWithMouse = true;
                    break;
                case Section.Pan:
                    camera.PanLocked = false;
                    break;
            }
        }

        public override void OnDialogAnimationComplete()
        {
            CameraMovement camera = Services.UI.CameraMovementScript;
            mSectionStartCameraData = camera.GetSaveData();
        }

        public override bool CanAdvance(TutorialManager manager)
        {
            // No checks run while the page is animating; the baseline is captured by
            // OnDialogAnimationComplete.
            if (manager.Dialog.IsAnimating)
                return false;

            CameraMovement camera = Services.UI.CameraMovementScript;

            switch (mCurrentSection)
            {
                case Section.Rotate:
                    // Folds the yaw difference onto the shorter arc: a start of 350 and a current
                    // 20 give 330, then 360 - 330 = 30, which is below the default 40.
                    float yDegrees = Mathf.Abs(mSectionStartCameraData.Rotation.y - camera.transform.eulerAngles.y) % 360;
                    float minDegrees = yDegrees > 180 ? 360 - yDegrees : yDegrees;
                    if (minDegrees >= AngleToAdvance)
                    {
                        Debug.Log("Advancing. angle = " + minDegrees);
                        OnStartSection(manager, Section.Zoom);
                    }
                    break;
                case Section.Zoom:
                    float zoomChange =
                        Mathf.Abs(
                            mSectionStartCameraData.ZoomDistance - camera.CurrentZoomDistance);
                    if (zoomChange > ZoomToAdvance)
                    {
                        Debug.Log("Advancing. zoom = " + zoomChange);
                        OnStartSection(manager, Section.Pan);
                    }
                    break;
                case Section.Pan:
                    // Uses squared distance, so no square root is needed; the default of 30 means
                    // the look-at point must move about 5.5 units.
                    float sqDistance =
                        Vector3.SqrMagnitude(
                            mSectionStartCameraData.LookAtPos - camera.CurrentCameraLookAtPos);
                    if (sqDistance > MoveSquaredToAdvance)
                    {
                        Debug.Log("Advancing. sqDistance = " + sqDistance);
                        OnStartSection(manager, Section.Complete);
                        // Returns false once more after switching to the Complete page; true comes
                        // only on a later poll.
                        return false;
                    }
                    break;
                case Section.Complete:
                    return true;
            }
            return false;
        }
    }
}
