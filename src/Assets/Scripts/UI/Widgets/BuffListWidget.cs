/*
 * Shows one button for each visible buff of a single GameObject and reuses a growing pool of
 * BuffButton instances. DisplayBuffsFor switches the owner: it hides the old buttons, removes the
 * listener for the previous owner's id, and subscribes to kBuffsChanged for the new owner. It then
 * refreshes. OnEvent refreshes on every event it receives. UpdateBuffButtons copies and sorts the
 * owner's buffs, fills buttons in order, creates new ones only when the pool runs short, and
 * deactivates the leftovers.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Widgets
{
    [DisallowMultipleComponent]
    public class BuffListWidget : MonoBehaviour, IGlobalEventHandler
    {
        public BuffButton BuffButtonPrefab;

        /// <summary>
        /// Pooled buttons are never destroyed, only deactivated, so index i always reuses the same
        /// instance.
        /// </summary>
        private List<BuffButton> mBuffButtons = new List<BuffButton>();
        private GameObject mCurrentBuffOwner;
        /// <summary>
        /// Instance id of the owner whose kBuffsChanged events are subscribed; 0 means no
        /// subscription has been made yet.
        /// </summary>
        private int mCurrentListenedId;

        public void UpdateBuffButtons()
        {
            if (mCurrentBuffOwner == null)
            {
                return;
            }

            BuffComponent buffComponent = mCurrentBuffOwner.GetComponent<BuffComponent>();

            int iBuff = 0;
            // Sorts a copy so the BuffComponent's own list keeps its order.
            List<BuffInstance> buffs = new List<BuffInstance>(buffComponent.Buffs);
            buffs.Sort();

            foreach (BuffInstance buff in buffs)
            {
                if (!buff.IsHidden)
                {
                    BuffButton currentButton = null;

                    // With 3 visible buffs and 2 pooled buttons, the third buff instantiates and
                    // pools a new button.
                    if (iBuff >= mBuffButtons.Count)
                    {
                        currentButton = Instantiate(BuffButtonPrefab, transform);
                        mBuffButtons.Add(currentButton);
                    }
                    else
                    {
                        currentButton = mBuffButtons[iBuff];
                    }

                    currentButton.UpdateData(buff);
                    currentButton.gameObject.SetActive(true);
                    ++iBuff;
                }
            }

            // Continues from iBuff: with 2 visible buffs and 5 pooled buttons, buttons 2 to 4 are
            // hidden.
            for (; iBuff < mBuffButtons.Count; ++iBuff)
            {
                mBuffButtons[iBuff].gameObject.SetActive(false);
            }
        }

        public void DisplayBuffsFor(GameObject owner)
        {
            if (mCurrentBuffOwner != owner)
            {
                HideAllButtons();

                if (mCurrentListenedId != 0)
                {
                    Services.EventsManager.RemoveListener(GlobalEventType.kBuffsChanged, GetInstanceID(), mCurrentListenedId);
                }

                // An owner without a BuffComponent is treated as null, because UpdateBuffButtons
                // calls GetComponent without checking the result.
                bool ownerIsValid = (owner != null) && (owner.GetComponent<BuffComponent>() != null);
                mCurrentBuffOwner = ownerIsValid ? owner : null;

                if (mCurrentBuffOwner != null)
                {
                    mCurrentListenedId = mCurrentBuffOwner.GetInstanceID();
                    Services.EventsManager.AddListener(GlobalEventType.kBuffsChanged, this.gameObject, mCurrentListenedId);
                }
            }

            // update button states
            UpdateBuffButtons();
        }

        private void HideAllButtons()
        {
            foreach (BuffButton button in mBuffButtons)
            {
                button.gameObject.SetActive(false);
            }
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            UpdateBuffButtons();
        }
    }
}
