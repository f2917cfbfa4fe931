using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    // Parent of the modal dialogs (blocking confirm/input dialogs, level up, tutorials, escape menu, character select),
    // placed after the rest of the UI so they draw over it. While any of them is open, the container's backdrop
    // is shown and catches the clicks meant for the UI and world behind it.
    public class BlockingDialogContainer : MonoBehaviour
    {
        public EscapeMenu EscMenu;

        private List<object> mOpenDialogs = new List<object>();
        private Image mBackdrop;

        public void OnInitFromUIService()
        {
            mBackdrop = GetComponent<Image>();
            mOpenDialogs.Clear();
            gameObject.SetActive(true);
            UpdateBackdrop();
        }

        public void AddDialog(object dialog)
        {
            if (!mOpenDialogs.Contains(dialog))
            {
                mOpenDialogs.Add(dialog);
            }

            // The latest dialog is drawn over the others.
            Component dialogComponent = dialog as Component;
            if (dialogComponent != null && dialogComponent.transform.parent == transform)
            {
                dialogComponent.transform.SetAsLastSibling();
            }

            UpdateBackdrop();
        }

        public void RemoveDialog(object dialog)
        {
            mOpenDialogs.Remove(dialog);
            UpdateBackdrop();
        }

        private void UpdateBackdrop()
        {
            if (mBackdrop != null)
            {
                mBackdrop.enabled = mOpenDialogs.Count > 0;
            }
        }
    }
}
