/*
 * Shows a character's relationships in a select-item dialog and, on accept, zooms the camera to
 * the chosen character. The ability can be used only by characters with at least one relationship,
 * and FormatTooltip adds a notice when there are none. The nested controller fills rows from the
 * actor's relationship component and records the chosen row's Guid tag. It acts on that Guid when
 * the accept option is clicked.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Assets.Scripts.Service.GlobalGameData;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    public class ShowRelationshipsAbility : AbilityAssetDefinition
    {
        public LocalizedString NoRelationships;
        public LocalizedString DialogTitle;
        public override bool CanBeUsed(GameObject user)
        {
            CharacterInstanceComponent characterUser = user.GetComponent<CharacterInstanceComponent>();
            if (characterUser == null)
                return false;
            RelationshipComponent component = characterUser.Relationships;
            if (component == null || component.RelationshipCount <= 0)
                return false;
            return true;
        }
        public override void FormatTooltip(GameObject user, TooltipTrigger tooltip)
        {
            base.FormatTooltip(user, tooltip);
            // Precondition: unlike CanBeUsed, this method expects the user to have a
            // CharacterInstanceComponent with a Relationships component.
            CharacterInstanceComponent characterUser = user.GetComponent<CharacterInstanceComponent>();
            if (characterUser.Relationships.RelationshipCount <= 0)
            {
                string body = Localization.LocalizeString(Description) + "\n" +
                    Localization.LocalizeError(NoRelationships);
                tooltip.SetText("BodyText", body);
            }
        }
        public override bool FinalizeUse(GameObject user)
        {
            // The title is localized with the user object as its argument.
            Services.UI.ShowItemDialog(new ShowRelationshipsDialogController(user, Localization.LocalizeString(DialogTitle, user)));
            return true;
        }
        private class ShowRelationshipsDialogController : SelectItemDialog.IController
        {
            private GameObjectRef mActorRef;

            private string mTitleText;
            /// <summary>
            /// Guid.Empty means nothing is chosen yet; accept does nothing until MarkItemAsChosen
            /// sets a real id.
            /// </summary>
            private Guid mSelectedGuid = Guid.Empty;

            public ShowRelationshipsDialogController(GameObject actor, string titleText)
            {
                mActorRef = new GameObjectRef(actor);
                mTitleText = titleText;
            }

            public void SetupLabels(SelectItemDialog dialog)
            {
                dialog.CountColumnTitleLabel.text = "Relationship";
                dialog.ItemColumnTitleLabel.text = "Character";
                dialog.Title.text = mTitleText;
                dialog.AcceptButtonData.ButtonText.text = "View";
            }

            public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
            {
                // The tags are the GuidId values passed to AddItem in PopulateDialog, so the cast
                // matches the rows this controller creates.
                mSelectedGuid = (Guid)tag;
            }

            public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
            {
                if (option == SelectItemDialog.Option.ACCEPT)
                {
                    if (mSelectedGuid != Guid.Empty)
                    {
                        var characterSelected = Services.CharacterManager.GetCharacter(mSelectedGuid);
                        if (characterSelected)
                        {
                            // The zoom change is the gap to a distance of 15: at a current
                            // distance of 22 the amount is -7, and at 10 it is 5.
                            float amount = 15f - Services.UI.CameraMovementScript.CurrentZoomDistance;
                            Services.UI.CameraMovementScript.ChangeZoom(amount);
                            Services.UI.RequestCameraZoomToTarget(characterSelected);
                        }
                    }
                }
                // Returns true for every option, whether or not a character was found.
                return true;
            }

            public void PopulateDialog(SelectItemDialog dialog)
            {
                GameObject actor = mActorRef.Get();
                // If the actor no longer exists, the dialog is left empty.
                if (actor == null)
                {
                    return;
                }
                CharacterInstanceComponent actorInstance = actor.GetComponent<CharacterInstanceComponent>();

                var relationshipComponent = actorInstance.Relationships;

                List<CharacterDescriptionComponent> relationships = new List<CharacterDescriptionComponent>();
                // Relationships whose other character has no description are skipped; the rest are
                // sorted by name before any rows are added.
                foreach(var r in relationshipComponent.GetRelationships())
                {
                    var relCharDesc = Services.CharacterManager.GetCharacterDescription(r.CharacterB);
                    if(relCharDesc != null)
                    {
                        relationships.Add(relCharDesc);
                    }
                }
                relationships.Sort(SelectCharacterDialogController.CompareName);

                var actorTraits = actorInstance.Traits;
                foreach (CharacterDescriptionComponent relationship in relationships)
                {
                    // Each row shows the portrait, the full name, the localized relationship name
                    // followed by a line break, and a TextMesh Pro sprite tag built from the
                    // relationship's emote name; the Guid is the row's tag.
                    var relationshipData = relationshipComponent.GetRelationshipTuning(relationship.GuidId);
                    string relationshipEmote = "<sprite name=\"" + relationshipData.Emote + "\">";
                    string traitName = Localization.LocalizeString(relationshipData.Name) + "<br>";
                    dialog.AddItem(relationship.GetThumbnail(ThumbnailService.ThumbnailType.Portrait),
                        relationship.FullName,
                        traitName,
                        relationshipEmote,
                        relationship.GuidId);
                }
            }

            public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
            {
                return true;
            }

            public void OnSortChanged(SelectItemDialog dialog)
            {
            }
        }
    }
}
