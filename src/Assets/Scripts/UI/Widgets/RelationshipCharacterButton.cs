/*
 * Character button that also shows how the currently selected character relates to the displayed
 * one, and opens an interaction menu on click. SetCharacter fills the base visuals first. It then
 * reads the selected object's relationship value toward the given guid and shows the matching
 * tuning icon and localized name in the image, label and status tooltip. A left double-click zooms
 * the camera; other clicks open the interaction menu, which appears only while the UI is in the
 * RTS controls state.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using ModelShark;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    /// <summary>
    /// Active RelationshipCharacterButton for InWorldRTSControls,
    /// shows stats related to relationship types
    /// </summary>
    public class RelationshipCharacterButton : SelectableCharacterButton
    {
        public Image RelStatusImage;
        public TMPro.TextMeshProUGUI RelStatusText;
        public TooltipTrigger RelStatusTooltip;
        public Vector3 InteractionMenuOffset;


        public override void SetCharacter(System.Guid characterGuid, bool displayUnknown = false)
        {
            base.SetCharacter(characterGuid, displayUnknown);

            // If there is no selected object, or it has no CharacterInstanceComponent, the
            // relationship image, text and tooltip are left as they were.
            var selectedObj = Services.UI.GetSelectedObject();
            if (selectedObj == null)
            {
                return;
            }

            var selectedCharInstance = selectedObj.GetComponent<CharacterInstanceComponent>();
            if (selectedCharInstance == null)
            {
                return;
            }

            var ourRelationship = selectedCharInstance.Relationships.GetRelationshipValue(characterGuid);
            var relData = GlobalGameData.Tuning.RelationshipData.GetRelationshipTypeData(ourRelationship);
            RelStatusImage.sprite = relData.Icon;
            var name = Localization.LocalizeString(relData.Name);
            RelStatusText.text = name;
            RelStatusTooltip.SetText("BodyText", name);
        }

        protected override void UpdateTooltip(CharacterDescriptionComponent selected)
        {
            base.UpdateTooltip(selected);
            // Replaces the base body text with the description, followed on a new line by the
            // localized InteractDirection.
            Tooltip.SetText("BodyText", Localization.GetDescription(selected.gameObject) + "\n" + Localization.LocalizeString(InteractDirection));
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (Services.UI == null)
            {
                return;
            }

            var gameObject = Services.CharacterManager.GetCharacter(mCharacterGuid);
            if (gameObject == null)
            {
                return;
            }

            // Unlike the base class, clicks never change focus; anything other than a left
            // double-click, including right clicks, opens the menu.
            if (eventData.button == PointerEventData.InputButton.Left && Services.UI.IsDoubleClicking())
            {
                Services.UI.RequestCameraZoomToTarget(gameObject);
                Services.UI.ConsumeDoubleClick();
                return;
            }

            ShowInteractions();
        }

        public void ShowInteractions()
        {
            var focus = Services.CharacterManager.GetCharacter(mCharacterGuid);

            if (focus != null)
            {
                var currentState = Services.UI.GetCurrentState() as InWorldStateRTSControls;

                if (currentState != null)
                {
                    CharacterInstanceComponent charInstance = focus.GetComponent<CharacterInstanceComponent>();

                    // The menu is placed at this button's position shifted by
                    // InteractionMenuOffset.
                    currentState.ShowCharacterInteractionMenu(charInstance, Vector3.zero,
                        transform.position + InteractionMenuOffset);
                }
            }
        }
    }
}
