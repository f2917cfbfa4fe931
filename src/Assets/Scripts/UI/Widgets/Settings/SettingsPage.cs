using Assets.Scripts.UI.Helpers;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets.Settings
{
    public abstract class SettingsPage : MonoBehaviour
    {
        public LocalizedUIText TabLabelText;

        /// <summary>
        /// This is called when the options screen is opened.
        /// This will be called on all tabs even if their GameObject is disabled.
        /// </summary>
        public abstract void OnOptionsScreenOpen();

        /// <summary>
        /// This is called when the options screen is closed.
        /// </summary>
        public abstract void OnScreenClose(bool accepted);

        /// <summary>
        /// This is called when the player is attempting to apply changes / close the screen without
        /// accepting their changes. If this returns true then the player will be warned that
        /// they have unapplied changes.
        /// </summary>
        /// <returns>True if there are to changes to reject, false otherwise.</returns>
        public abstract bool HasEdits();
    }
}
