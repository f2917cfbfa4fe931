// The tutorial's canvas as its scene holds it (shown when the level has loaded): the tutorial dialog with its page buttons, the tips
// the steps show beside the HUD, the button that skips to the end, and the focus prefab the manager puts on the UI canvas.
using Assets.Scripts.UI.Tutorial;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Catizens.Host.Content;

namespace Catizens.Host
{
    public static partial class Ui
    {
        /// <summary>
        /// Everything is built under an inactive canvas. The manager gets references to the canvas,
        /// the dialog, the speed-up tip and the focus prefab, and the caller gets the canvas back.
        /// </summary>
        internal static GameObject TutorialCanvas(TutorialManager manager)
        {
            GameObject canvas = new GameObject("TutorialCanvas", typeof(RectTransform), typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            // The canvas is deactivated before its children are added, so none of them shows until
            // the canvas is switched on.
            canvas.SetActive(false);
            manager.TutorialCanvas = canvas.GetComponent<Canvas>();

            GameObject go = Node(canvas, "TutorialDialog", typeof(TutorialDialog));
            TutorialDialog dialog = go.GetComponent<TutorialDialog>();
            dialog.BackgroundImage = Image(go, "Background");
            dialog.Overlay = Image(go, "Picture");
            dialog.TitleText = Text(go, "Title");
            dialog.DescriptionText = Text(go, "Description");
            dialog.PreviousButton = Button(go, "Previous");
            Caption(dialog.PreviousButton, "Back");
            // Back is wired as a persistent listener, so the call is stored on the button's
            // onClick like an inspector-set handler.
            UnityEventTools.AddPersistentListener(dialog.PreviousButton.onClick, dialog.OnPreviousButtonClicked);
            Button next = Button(go, "Next");
            // The Next button itself is not stored on the dialog. Only its caption text is kept,
            // next to the ButtonNext and ButtonFinished strings defined just below.
            dialog.NextButtonText = Caption(next, "Next");
            UnityEventTools.AddPersistentListener(next.onClick, dialog.OnNextButtonClicked);
            dialog.ButtonNext = L("Next");
            dialog.ButtonFinished = L("Got it");
            manager.Dialog = dialog;

            // TutorialTip leaves this tip inactive. Only the manager holds a reference to it.
            manager.SpeedUpTooltip = TutorialTip(canvas, "SpeedUpTip", "Speed the game up with Faster or Fastest (F2, F3)");
            Button skip = Button(canvas, "SkipTutorial");
            Caption(skip, "Skip the tutorial");
            // Skip is wired straight to the manager rather than to the dialog.
            UnityEventTools.AddPersistentListener(skip.onClick, manager.SkipToLastPart);

            // The focus frame is a prefab and not a child of this canvas. It has three rows: Top,
            // a MiddleRow holding Left, Focus and Right, and Bottom. Only the Focus piece gets a
            // sprite.
            GameObject focus = Unity.Prefab("Focus", typeof(RectTransform), typeof(FocusWidget));
            FocusWidget widget = focus.GetComponent<FocusWidget>();
            widget.Top = (RectTransform)Image(focus, "Top").transform;
            widget.MiddleRow = (RectTransform)Node(focus, "MiddleRow").transform;
            widget.Left = (RectTransform)Image(widget.MiddleRow.gameObject, "Left").transform;
            widget.Focus = (RectTransform)Image(widget.MiddleRow.gameObject, "Focus").transform;
            widget.Focus.GetComponent<Image>().sprite = Art("focus");
            widget.Right = (RectTransform)Image(widget.MiddleRow.gameObject, "Right").transform;
            widget.Bottom = (RectTransform)Image(focus, "Bottom").transform;
            manager.FocusPrefab = widget;
            return canvas;
        }

        // A tip beside the HUD, hidden until its step shows it.
        internal static GameObject TutorialTip(GameObject canvas, string name, string text)
        {
            GameObject go = Node(canvas, name);
            // The tip's text is assigned as a plain string, unlike the dialog captions, which go
            // through L.
            Text(go, "Text").text = text;
            // The tip is deactivated after its text is set, so it stays hidden until something
            // activates it.
            go.SetActive(false);
            return go;
        }
    }
}
