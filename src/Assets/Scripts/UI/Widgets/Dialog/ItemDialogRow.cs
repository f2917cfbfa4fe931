/*
 * One selectable row in an item list, with an icon, name, description, count, tooltip and an
 * opaque tag identifying the item for its owner. SetOwner must be called before any click, since
 * selection reads the owner's toggle mode and reports every change back through IDialogOwner.
 * SetData fills the row and sets how clicks behave; OnSelect and Deselect change the selected flag
 * and recolour the background between SelectedColor and UnSelectedColor.
 */
using Assets.Scripts.Service;
using ModelShark;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  [DisallowMultipleComponent]
  public class ItemDialogRow : MonoBehaviour
  {
    public Image Icon;
    public RawImage RawIcon;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescriptionText;
    public TextMeshProUGUI CountText;
    public Button Button;
    public Image BackgroundImage;
    public GameObject[] AdditionalIcons;
    public Color SelectedColor;
    public Color UnSelectedColor;
    public TooltipTrigger Tooltip;
    public object ItemTag;
    protected ItemDialogRow.IDialogOwner mDialog;
    protected bool mIsSelected;
    private bool mShouldToggleSelect;
    private ItemDialogRow.InteractionType mInteractionState;

    public bool IsSelected
    {
      get
      {
        return this.mIsSelected;
      }
    }

    private void Awake()
    {
      this.Button.onClick.AddListener(new UnityAction(this.OnSelect));
      // Falls back to components on the same GameObject when the inspector fields are empty.
      if ((UnityEngine.Object) this.BackgroundImage == (UnityEngine.Object) null)
        this.BackgroundImage = this.GetComponent<Image>();
      if (!((UnityEngine.Object) this.Tooltip == (UnityEngine.Object) null))
        return;
      this.Tooltip = this.GetComponent<TooltipTrigger>();
    }

    public void SetOwner(ItemDialogRow.IDialogOwner dialog)
    {
      this.mDialog = dialog;
      this.mShouldToggleSelect = dialog.ShouldToggleSelect;
    }

    /// <summary>
    /// Uses part of a texture as the icon: rect goes straight to uvRect, then SetData fills the
    /// rest with a null sprite so the texture stays in place. Without a RawIcon, the texture is
    /// dropped.
    /// </summary>
    public void SetTextureData(Texture texture, Rect rect, string name, string description, string count, object tag, ItemDialogRow.InteractionType interactionState)
    {
      if ((UnityEngine.Object) texture != (UnityEngine.Object) null && (UnityEngine.Object) this.RawIcon != (UnityEngine.Object) null)
      {
        this.RawIcon.texture = texture;
        this.RawIcon.uvRect = rect;
      }
      this.SetData((Sprite) null, Color.white, name, description, count, tag, interactionState);
    }

    public virtual void SetData(Sprite icon, Color iconColor, string name, string description, string count, object tag, ItemDialogRow.InteractionType interactionState)
    {
      // A null icon leaves whatever icon the row already showed.
      if ((UnityEngine.Object) icon != (UnityEngine.Object) null)
      {
        // A RawIcon takes priority over Icon; its uvRect is reset to the whole texture in case
        // SetTextureData cropped it earlier.
        if ((UnityEngine.Object) this.RawIcon != (UnityEngine.Object) null)
        {
          this.RawIcon.texture = (Texture) icon.texture;
          this.RawIcon.color = iconColor;
          this.RawIcon.uvRect = new Rect(0.0f, 0.0f, 1f, 1f);
        }
        else
        {
          this.Icon.sprite = icon;
          this.Icon.color = iconColor;
        }
      }
      this.NameText.text = name;
      if ((UnityEngine.Object) this.DescriptionText != (UnityEngine.Object) null)
        this.DescriptionText.text = description;
      if ((UnityEngine.Object) this.CountText != (UnityEngine.Object) null)
        this.CountText.text = count;
      if ((UnityEngine.Object) this.Tooltip != (UnityEngine.Object) null)
      {
        // The tooltip shows the description under the BodyText key and is switched off when there
        // is no description.
        if (description != null)
        {
          this.Tooltip.SetText("BodyText", description);
          this.Tooltip.enabled = true;
        }
        else
          this.Tooltip.enabled = false;
      }
      if (this.AdditionalIcons != null && this.AdditionalIcons.Length != 0)
      {
        foreach (GameObject additionalIcon in this.AdditionalIcons)
          additionalIcon.SetActive(false);
      }
      this.ItemTag = tag;
      this.mInteractionState = interactionState;
      if (!((UnityEngine.Object) this.Button != (UnityEngine.Object) null))
        return;
      // IgnoreClicks keeps the button clickable, but OnSelect ignores the click; only Disabled
      // greys the button out.
      this.Button.interactable = this.mInteractionState != ItemDialogRow.InteractionType.Disabled;
    }

    protected virtual void UpdateData()
    {
      this.BackgroundImage.color = this.mIsSelected ? this.SelectedColor : this.UnSelectedColor;
    }

    /// <summary>
    /// Reapplies the background colour each time the row becomes active.
    /// </summary>
    private void OnEnable()
    {
      this.BackgroundImage.color = this.mIsSelected ? this.SelectedColor : this.UnSelectedColor;
    }

    public void OnSelect()
    {
      if (this.mInteractionState == ItemDialogRow.InteractionType.IgnoreClicks)
        return;
      bool mIsSelected = this.mIsSelected;
      // Toggle mode: a click on an unselected row selects it only if the owner's CanAddSelected
      // allows it, and a click on a selected row deselects it.
      if (this.mShouldToggleSelect)
      {
        if (!mIsSelected)
        {
          if (this.mDialog.CanAddSelected(this))
          {
            this.mIsSelected = true;
            this.mDialog.OnItemSelected(this);
          }
        }
        else
        {
          this.mIsSelected = false;
          this.mDialog.OnItemDeselected(this);
        }
      }
      else
      {
        // Single mode: every click selects the row and notifies the owner again, even if the row
        // is already selected.
        this.mIsSelected = true;
        this.mDialog.OnItemSelected(this);
      }
      if ((UnityEngine.Object) this.BackgroundImage != (UnityEngine.Object) null)
        this.BackgroundImage.color = this.mIsSelected ? this.SelectedColor : this.UnSelectedColor;
      this.UpdateData();
    }

    /// <summary>
    /// Always notifies the owner, whether or not the row was selected.
    /// </summary>
    public virtual void Deselect()
    {
      this.mIsSelected = false;
      this.UpdateData();
      this.mDialog.OnItemDeselected(this);
    }

    public interface IDialogOwner
    {
      bool CanAddSelected(ItemDialogRow row);

      void OnItemSelected(ItemDialogRow row);

      void OnItemDeselected(ItemDialogRow row);

      void OnItemMouseOver(ItemDialogRow row);

      bool ShouldToggleSelect { get; }
    }

    public enum InteractionType
    {
      Interactable,
      Disabled,
      IgnoreClicks,
    }
  }
}
