/*
 * Coordinates a set of settings pages as one options screen. Enabling it clears the accepted flag,
 * resets each tab label, tells each page the screen opened and pushes itself on the escape stack.
 * Close reports the flag to each page, deactivates the object and leaves the escape stack.
 * OnTabsChanged marks tabs whose page has edits with ModifiedTabSuffix.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets
{
    public class OptionsScreen : MonoBehaviour, IEscStackElement
    {
        public Settings.SettingsPage[] Tabs;
        public string ModifiedTabSuffix = "*";

        /// <summary>
        /// Only OnAccept sets this, and OnEnable clears it, so Esc or a plain Close reports false
        /// to the pages.
        /// </summary>
        private bool mWasAccepted = false;

        void OnEnable()
        {
            mWasAccepted = false;

            foreach(Settings.SettingsPage page in Tabs)
            {
                page.TabLabelText.SetToLocalizedText(null);
                page.OnOptionsScreenOpen();
            }

            UIService.PushEscStack(this);
        }

        public void Close()
        {
            foreach(Settings.SettingsPage page in Tabs)
            {
                page.OnScreenClose(mWasAccepted);
            }

            gameObject.SetActive(false);
            UIService.RemoveFromEscStack(this);
        }

        public void OnAccept()
        {
            mWasAccepted = true;
            Close();
        }

        public void OnResetGraphics()
        {
            AutoQuality.wipeCache();
            AutoQuality.RunMe();
        }

        public void OnTabsChanged()
        {
            foreach (Settings.SettingsPage page in Tabs)
            {
                if (page.HasEdits())
                {
                    page.TabLabelText.SetToLocalizedText(ModifiedTabSuffix);
                }
                else
                {
                    page.TabLabelText.SetToLocalizedText(null);
                }
            }
        }

        public bool OnEsc()
        {
            Close();
            return true;
        }
    }
}
