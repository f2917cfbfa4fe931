/*
 * Shows one interaction in the queue panel: its name, icon, tooltip and a cancel button. It keeps
 * the interaction id and owner id so that a later click can cancel that interaction. Show fills
 * the visuals and activates the button, and Hide deactivates it and zeroes both ids.
 * OnCancelButtonClicked looks up the owner by id and asks its queue component to cancel the
 * interaction.
 */
using ModelShark;
using UnityEngine;
using UnityEngine.Localization;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.InteractionQueue
{
  public class InteractionVisualButton : MonoBehaviour
  {
    public GameObject Container;

    public Image NextArrow;

    public TMPro.TextMeshProUGUI InteractionName;

    public Button CancelButton;

    public Image Icon;

    public TooltipTrigger Tooltip;

    public Sprite DefaultIcon;

    public GameObject CanceledOverlay;

    public LocalizedString InteractionTooltip;

    private int mInteractionId;

    private long mOwnerId;

    private void Awake()
    {
      // The listener is registered once in Awake, so repeated Show calls do not stack listeners.
      CancelButton.onClick.AddListener(OnCancelButtonClicked);
    }

    public void OnCancelButtonClicked()
    {
      // After Hide the owner id is 0. A click then cancels nothing unless the lookup finds an
      // object for that id.
      GameObject owner = Services.ObjectManager.GetObject(mOwnerId);
      if (owner != null)
      {
        // The overlay appears only when the queue reports success. The button stays interactable
        // until the next Show.
        bool cancelled = owner.GetComponent<InteractionQueueComponent>().TryUserCancelInteraction(mInteractionId);
        if (cancelled)
        {
          CanceledOverlay.gameObject.SetActive(value: true);
        }
      }
    }

    public void Hide()
    {
      base.gameObject.SetActive(value: false);
      mInteractionId = 0;
      mOwnerId = 0L;
    }

    public bool Show(long ownerId, Interaction interaction)
    {
      string localizedName = interaction.GetLocalizedName();
      if (InteractionName != null)
      {
        InteractionName.text = localizedName;
      }
      if (Icon != null)
      {
        Icon.sprite = interaction.GetIcon();
        if (Icon.sprite == null)
        {
          Debug.LogWarning("Interaction " + interaction + " does not have an icon but is being show in the queue");
          // If the interaction has no icon, DefaultIcon is used and a warning is logged.
          Icon.sprite = DefaultIcon;
        }
      }
      if (Tooltip != null)
      {
        string text = localizedName;
        string targetLocalizedName = interaction.GetTargetLocalizedName();
        if (targetLocalizedName != null)
        {
          // When there is a target, the tooltip is built from the InteractionTooltip pattern with
          // the interaction and target names. Otherwise it is just the interaction name.
          text = Localization.LocalizeString(InteractionTooltip, localizedName, targetLocalizedName);
        }
        Tooltip.SetText("BodyText", text);
      }
      bool isCancelled = interaction.HasOneOfExitReason(Interaction.ExitReason.USER_CANCELLED);
      CanceledOverlay.gameObject.SetActive(isCancelled);
      // The button is disabled for interactions already cancelled by the user and for those that
      // cannot be cancelled.
      CancelButton.interactable = !isCancelled && interaction.IsCancellable;
      mInteractionId = interaction.Id;
      mOwnerId = ownerId;
      base.gameObject.SetActive(value: true);
      // This always returns true, so the caller's slot always advances.
      return true;
    }
  }
}
