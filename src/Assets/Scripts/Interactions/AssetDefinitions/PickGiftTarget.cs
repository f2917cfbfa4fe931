/*
 * Offers an immediate interaction that opens a dialog listing the actor's relationships with
 * player-controllable characters. On Accept it queues the GiveGift continuation aimed at the
 * chosen character. ComprehensiveTest refuses with a tooltip when a required placed object is
 * missing from town or the actor has no relationships, and otherwise defers to the base test; Test
 * only requires carrying tuning. The controller keeps the actor, target and definition, disables
 * every row while gold is below the continuation's cost, records the chosen character's Guid from
 * the row tag, and hands it to the interaction on Accept.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class PickGiftTarget : ImmediateInteractionDefinition
    {
        /// <summary>
        /// Optional; when left null, ComprehensiveTest skips the placed-object check.
        /// </summary>
        public CatalogInfo RequiredPlacedItem;

        public LocalizedString NoPlacedItemTooltip;
        public LocalizedString NoRelationshipsTooltip;

        public LocalizedString DialogCountColumnTitleLabel;
        public LocalizedString DialogItemColumnTitleLabel;
        public LocalizedString DialogTitle;
        public LocalizedString DialogAcceptButtonText;

        public GiveGift Continuation;

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            Services.UI.ShowItemDialog(new PickGiftTargetController(actor, target, this));
        }

        public override InteractionTestResult ComprehensiveTest(InteractionData data)
        {
            // This check runs first, so when both conditions fail the player sees the
            // missing-object tooltip rather than the relationships one.
            if ((RequiredPlacedItem != null) && (Services.Town.GetPlacedObjectCount(RequiredPlacedItem.AssetPath) <= 0))
            {
                return new InteractionTestResult(this, data, false, Localization.LocalizeString(NoPlacedItemTooltip, RequiredPlacedItem));
            }

            GameObject actor = data.Actor;
            CharacterInstanceComponent characterInstance = actor.GetComponent<CharacterInstanceComponent>();
            // A missing character component, a missing relationship component and a count of zero
            // all give the same refusal, localized with the actor as its argument.
            if ((characterInstance == null) || (characterInstance.Relationships == null) || (characterInstance.Relationships.RelationshipCount <= 0))
            {
                return new InteractionTestResult(this, data, false, Localization.LocalizeString(NoRelationshipsTooltip, actor));
            }

            // The base class decides only after both custom checks pass.
            return base.ComprehensiveTest(data);
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            if (!actor.GetComponent<PostureComponent>().HasTuningForPosture(PostureType.CARRYING_OBJECT))
            {
                return false;
            }

            return true;
        }

        private class PickGiftTargetController : SelectItemDialog.IController
        {
            private PickGiftTarget mDef;
            private GameObjectRef mActorRef;
            private GameObjectRef mTargetRef;
            /// <summary>
            /// Set from the row tag, which PopulateDialog fills with each character's GuidId; the
            /// cast in MarkItemAsChosen relies on that tag type.
            /// </summary>
            private Guid mChosenReceiverId;

            public PickGiftTargetController(GameObject actor, GameObject target, PickGiftTarget def)
            {
                mActorRef = new GameObjectRef(actor);
                mTargetRef = new GameObjectRef(target);
                mDef = def;
            }

            bool SelectItemDialog.IController.IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
            {
                GameObject actor = mActorRef.Get();
                if (actor == null)
                {
                    return false;
                }

                // The tag is never consulted, so affordability applies to every row alike.
                // Example: with GoldCost 50 and 49 gold held no row is enabled, and with 50 held
                // all rows are.
                int goldCount = Services.InventoryManager.GetCount(InventoryItemType.GOLD);
                if (goldCount < mDef.Continuation.GoldCost)
                {
                    return false;
                }

                return true;
            }

            void SelectItemDialog.IController.MarkItemAsChosen(SelectItemDialog dialog, object tag)
            {
                mChosenReceiverId = (Guid)tag;
            }

            bool SelectItemDialog.IController.OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
            {
                if (option == SelectItemDialog.Option.ACCEPT)
                {
                    if (mChosenReceiverId != null)
                    {
                        GameObject actor = mActorRef.Get();
                        GameObject target = mTargetRef.Get();
                        if ((actor != null) && (target != null))
                        {
                            InteractionData data = new InteractionData(actor, target, Interaction.InteractionPriority.USER_DIRECTED);
                            // The Continuation must produce a GiveGiftInteraction, since the
                            // receiver is set on the cast result.
                            GiveGift.GiveGiftInteraction interaction = mDef.Continuation.CreateAndSetupInstance(data) as GiveGift.GiveGiftInteraction;
                            interaction.GiftReceiver = mChosenReceiverId;
                            actor.GetComponent<InteractionQueueComponent>().AddNext(interaction, true);
                        }
                    }
                }

                // True is returned for every option, whether or not a gift interaction was queued.
                return true;
            }

            void SelectItemDialog.IController.OnSortChanged(SelectItemDialog dialog)
            {
            }

            void SelectItemDialog.IController.PopulateDialog(SelectItemDialog dialog)
            {
                GameObject actor = mActorRef.Get();
                CharacterInstanceComponent characterInstance = actor.GetComponent<CharacterInstanceComponent>();
                RelationshipComponent relationships = characterInstance.Relationships;

                List<CharacterDescriptionComponent> validRelationships = new List<CharacterDescriptionComponent>();
                var relationshipsList = relationships.GetRelationships();
                foreach (Relationship relationship in relationshipsList)
                {
                    CharacterDescriptionComponent otherCharacterDesc = Services.CharacterManager.GetCharacterDescription(relationship.CharacterB);
                    // A relationship is listed only if the other character has a description, is
                    // currently instantiated and is player-controllable; any other relationship is
                    // dropped without notice.
                    if ((otherCharacterDesc != null) && (otherCharacterDesc.Instantiated != null))
                    {
                        long objectId = Utils.GetObjectId(otherCharacterDesc.Instantiated.gameObject);
                        if (Services.CharacterManager.IsPlayerControllableCharacter(objectId))
                        {
                            validRelationships.Add(otherCharacterDesc);
                        }
                    }
                }
                // Sorting by name before adding rows makes the dialog order follow the comparer,
                // not the order in which relationships are stored.
                validRelationships.Sort(SelectCharacterDialogController.CompareName);

                foreach (CharacterDescriptionComponent companionCharacterDescription in validRelationships)
                {
                    // The relationship tuning is looked up per companion to get both the emote for
                    // the count column and the type name for the description.
                    RelationshipTuning.RelationshipTypeData typeNames = relationships.GetRelationshipTuning(companionCharacterDescription.GuidId);
                    // The count column holds a rich-text sprite tag built from the emote name, not
                    // a number.
                    string relationshipType = "<sprite name=\"" + typeNames.Emote + "\">";
                    string description = Localization.LocalizeString(typeNames.Name) + "<br>";
                    // The portrait thumbnail and full name fill the row, and the GuidId becomes
                    // the row tag.
                    dialog.AddItem(companionCharacterDescription.GetThumbnail(ThumbnailService.ThumbnailType.Portrait), companionCharacterDescription.FullName, description, relationshipType, companionCharacterDescription.GuidId);
                }
            }

            void SelectItemDialog.IController.SetupLabels(SelectItemDialog dialog)
            {
                dialog.CountColumnTitleLabel.text = Localization.LocalizeString(mDef.DialogCountColumnTitleLabel);
                dialog.ItemColumnTitleLabel.text = Localization.LocalizeString(mDef.DialogItemColumnTitleLabel);
                dialog.Title.text = Localization.LocalizeString(mDef.DialogTitle);
                // The accept button text is localized with the gold cost as its argument, so the
                // price appears on the button.
                dialog.AcceptButtonData.ButtonText.text = Localization.LocalizeString(mDef.DialogAcceptButtonText, mDef.Continuation.GoldCost);
            }
        }


    }
}
