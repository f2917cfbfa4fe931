/*
 * Displays one character, identified by guid, as a clickable thumbnail with an optional profession
 * icon and tooltip. SetCharacter is the entry point. It stores the guid, resolves the character's
 * description and fills the thumbnail, tint, icon and tooltip. With an empty guid it resets to the
 * default sprite and hides the object unless asked to show an unknown slot. The pointer handlers
 * look up the live character from the stored guid on every event, and they ignore clicks when the
 * character manager returns no object. Derived buttons override SetCharacter, UpdateTooltip and
 * OnPointerClick.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using static Assets.Scripts.Service.ThumbnailService;
using Assets.Scripts.UI.StateMachine;
using ModelShark;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    /// <summary>
    /// Base display for selectable character buttons. Contains
    /// some core UI elements.
    /// </summary>
    public class SelectableCharacterButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
    {
        /// <summary>
        /// Chooses what ChangeFocusToCharacter does. SetFocusOnly only sets the UI's selected
        /// object; any other value, including Nothing, makes the character the only selected
        /// character.
        /// </summary>
        public enum ClickBehavior
        {
            Nothing = -1,
            SetFocusOnly = 0,
            SelectOnlyClicked = 1
        }

        public ClickBehavior OnClickAction = ClickBehavior.SetFocusOnly;

        public Color SelectedCharacterColor;
        public Color NotSelectedCharacterColor;

        public StatType[] DisplayedStats;
        public Image ThumbnailImage;

        public ThumbnailType ThumbnailTypeToShow;
        public Image ProfessionIcon;

        public TooltipTrigger Tooltip;

        public LocalizedString InteractDirection;

        /// <summary>
        /// Guid.Empty means no character is shown. SetCharacter may replace the passed guid with
        /// the one stored on the resolved description.
        /// </summary>
        protected Guid mCharacterGuid = Guid.Empty;
        private Sprite mDefaultThumbnailSprite;

        void Awake()
        {
            // The sprite assigned in the scene is kept as the fallback for missing thumbnails and
            // empty slots.
            mDefaultThumbnailSprite = ThumbnailImage.sprite;
            // Pointer events register only over thumbnail pixels with alpha of at least 0.5, so
            // transparent areas do not catch clicks.
            ThumbnailImage.alphaHitTestMinimumThreshold = 0.5f;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Services.CharacterManager != null)
            {
                // The tooltip is rebuilt on each hover, so it reflects the character's current
                // name and description.
                var charDescComponent = GlobalGameData.Instance.CharactersData.GetCharacterDescription(mCharacterGuid);
                if (charDescComponent != null)
                {
                    UpdateTooltip(charDescComponent);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Services.UI == null)
            {
                return;
            }

            GameObject gameObject = Services.CharacterManager.GetCharacter(mCharacterGuid);
            if (gameObject == null)
            {
                return;
            }

            // A left click always moves focus first. A double-click then zooms the camera and
            // stops there; otherwise, holding either Alt key makes the character the only
            // selection regardless of OnClickAction.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ChangeFocusToCharacter();

                if (Services.UI.IsDoubleClicking())
                {
                    Services.UI.RequestCameraZoomToTarget(gameObject);
                    Services.UI.ConsumeDoubleClick();
                    return;
                }

                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                {
                    Services.CharacterManager.SetAsOnlySelectedCharacter(gameObject);
                    return;
                }
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                ChangeFocusToCharacter();
                Services.UI.RequestCameraFollowTarget(gameObject);
            }
        }

        private void ChangeFocusToCharacter()
        {
            if (Services.CharacterManager != null)
            {
                var gameObject = Services.CharacterManager.GetCharacter(mCharacterGuid);
                if (gameObject != null)
                {
                    if (OnClickAction == ClickBehavior.SetFocusOnly)
                    {
                        Services.UI.SetSelectedObject(Utils.GetObjectId(gameObject));
                    }
                    else
                    {
                        Services.CharacterManager.SetAsOnlySelectedCharacter(gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// The title is the character's name. The body is the localized InteractDirection when that
        /// is set, and the character's description otherwise. Without a Tooltip, nothing changes.
        /// </summary>
        protected virtual void UpdateTooltip(CharacterDescriptionComponent selected)
        {
            if (Tooltip == null)
            {
                return;
            }

            Tooltip.SetText("TitleText", Localization.GetName(selected.gameObject, false));

            string descContent = !InteractDirection.IsEmpty ? Localization.LocalizeString(InteractDirection, selected.gameObject) :
                                                              Localization.GetDescription(selected.gameObject);

            Tooltip.SetText("BodyText", descContent);
        }

        public virtual void SetCharacter(Guid characterGuid, bool displayUnknown = false)
        {
            mCharacterGuid = characterGuid;
            var gameObj = gameObject;
            if (mCharacterGuid != Guid.Empty)
            {
                // Global game data is tried first; the character manager is asked only when global
                // data has no description for the guid.
                var charDescComponent = GlobalGameData.Instance.CharactersData.GetCharacterDescription(mCharacterGuid);
                if (charDescComponent == null)
                {
                    charDescComponent = Services.CharacterManager.GetCharacterDescription(mCharacterGuid);
                }

                mCharacterGuid = charDescComponent.GuidId;
                // This stays 0 when the description has no instantiated object, and
                // IsSelectedObject is then asked about 0.
                long gameObjectId = 0;
                if (charDescComponent.Instantiated != null)
                {
                    gameObjectId = Utils.GetObjectId(charDescComponent.Instantiated.gameObject);
                }

                bool isSelectedObject = (Services.UI != null) && Services.UI.IsSelectedObject(gameObjectId);

                Sprite thumbnailSprite = charDescComponent.GetThumbnail(ThumbnailTypeToShow);
                ThumbnailImage.sprite = thumbnailSprite ?? mDefaultThumbnailSprite;
                ThumbnailImage.color = isSelectedObject ? SelectedCharacterColor : NotSelectedCharacterColor;
                ThumbnailImage.DisableSpriteOptimizations();

                ProfessionComponent profComponent = charDescComponent.GetComponent<ProfessionComponent>();
                // Without a ProfessionComponent the icon keeps its previous sprite and visibility;
                // with one, a null tuning icon hides it.
                if ((profComponent != null) && (ProfessionIcon != null))
                {
                    var sprite = profComponent.CurrentProfessionTuning.Icon;
                    ProfessionIcon.sprite = sprite;
                    ProfessionIcon.enabled = (sprite != null);
                }

                if (Tooltip != null)
                {
                    Tooltip.enabled = true;
                }

                UpdateTooltip(charDescComponent);

                // Assume gameobject is active, since we're setting a new character to the object
                gameObj.SetActive(true);
            }
            else
            {
                if (Tooltip != null)
                {
                    Tooltip.enabled = false;
                }

                mCharacterGuid = Guid.Empty;

                if (ProfessionIcon != null)
                {
                    ProfessionIcon.enabled = false;
                }

                ThumbnailImage.sprite = mDefaultThumbnailSprite;
                ThumbnailImage.color = NotSelectedCharacterColor;
                ThumbnailImage.DisableSpriteOptimizations();

                // With displayUnknown the object stays visible as a blank slot, with the default
                // sprite and a disabled tooltip; otherwise it is hidden.
                gameObj.SetActive(displayUnknown);
            }

        }
    }
}
