/*
 * Base for tutorial steps driven by a TutorialManager. SetUp opens the shared dialog with this
 * step as its controller, subclasses decide through CanAdvance when the step is done, and TearDown
 * closes the dialog again. The dialog is only opened and closed when the step has pages, while
 * focus is cleared in both setup and teardown.
 */
using Assets.Scripts.UI.StateMachine;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.UI.Widgets;
using Localization = UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Tutorial
{
    public abstract class TutorialStep : MonoBehaviour
    {
        [Serializable]
        public class TutorialPage
        {
            public Localization.LocalizedString Title;
            public Localization.LocalizedString Description;
            public float MinDisplayTime;
            public Sprite Overlay;
        }

        public Localization.LocalizedString Name;

        public TutorialPage[] DialogPages;

        public abstract bool CanAdvance(TutorialManager manager);

        public virtual void SetUp(TutorialManager manager)
        {
            if (DialogPages != null
                && DialogPages.Length != 0)
            {
                manager.Dialog.SetController(this);
                manager.Dialog.Show();
                manager.Focus.ClearFocus();
            }
        }

        public virtual void TearDown(TutorialManager manager)
        {
            if (DialogPages != null
                && DialogPages.Length != 0)
            {
                manager.Dialog.Close();
            }
            // Runs even without pages, so focus set during the step is dropped even when no dialog
            // was shown.
            manager.Focus.ClearFocus();
        }

        public virtual void OnDialogClosed()
        {
        }

        public virtual void OnDialogAnimationComplete()
        {
        }
    }
}
