/*
 * Offers an immediate interaction that opens an item dialog listing the kinds of equipment held in
 * inventory. When the player accepts with a row chosen, it queues the Continuation interaction on
 * the actor with that equipment. Test hides the option unless the target is a registered container
 * or not a container at all, inventory holds at least one equipment item, and the actor has
 * carrying tuning. The private controller keeps the actor, target and definition passed to
 * RunImmediate, records the chosen catalog in MarkItemAsChosen, and reads it back when Accept is
 * clicked.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class PickEquipTarget : ImmediateInteractionDefinition
    {
        public LocalizedString DialogCountColumnTitleLabel;
        public LocalizedString DialogItemColumnTitleLabel;
        public LocalizedString DialogTitle;
        public LocalizedString DialogAcceptButtonText;

        /// <summary>
        /// CreateAndSetupInstance must produce an EquipItemFromStorageInteraction, because the
        /// accept handler casts to that type and sets the chosen catalog on the result.
        /// </summary>
        public EquipItemFromStorage Continuation;

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            Services.UI.ShowItemDialog(new PickEquipmentController(actor, target, this));
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            ContainerComponent container = target.GetComponent<ContainerComponent>();
            // A target without a ContainerComponent passes this check; only a container that
            // exists but is not registered blocks the interaction.
            if (container != null && !container.IsRegisteredContainer)
            {
                return false;
            }

            // Example: with zero equipment items in inventory the count is 0, so the dialog is
            // never offered.
            if (Services.InventoryManager.GetCount(InventoryItemType.EQUIPMENT) <= 0)
            {
                return false;
            }

            if (!actor.GetComponent<PostureComponent>().HasTuningForPosture(PostureType.CARRYING_OBJECT))
            {
                return false;
            }

            return true;
        }

        private class PickEquipmentController : SelectItemDialog.IController
        {
            private PickEquipTarget mDef;
            private GameObjectRef mActorRef;
            private GameObjectRef mTargetRef;
            /// <summary>
            /// Stays null until a row is marked, and the accept handler queues nothing while it is
            /// null.
            /// </summary>
            private EquipmentCatalogInfo mChosenEquipmentCatalog;

            public PickEquipmentController(GameObject actor, GameObject target, PickEquipTarget def)
            {
                mActorRef = new GameObjectRef(actor);
                mTargetRef = new GameObjectRef(target);
                mDef = def;
            }

            bool SelectItemDialog.IController.IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
            {
                // The actor may be gone by the time the dialog asks, so a missing actor disables
                // every row.
                GameObject actor = mActorRef.Get();
                if (actor == null)
                {
                    return false;
                }

                EquipmentHolderComponent equipHolder = actor.GetComponent<CharacterInstanceComponent>().Equipment;
                if (equipHolder == null)
                {
                    return false;
                }

                // PopulateDialog tags each row with its catalog, so the tag is expected to be that
                // catalog; the equipment holder decides whether this actor can wear it.
                EquipmentCatalogInfo equipCatalog = tag as EquipmentCatalogInfo;
                if (!equipHolder.CanEquip(equipCatalog))
                {
                    return false;
                }

                return true;
            }

            void SelectItemDialog.IController.MarkItemAsChosen(SelectItemDialog dialog, object tag)
            {
                mChosenEquipmentCatalog = (EquipmentCatalogInfo)tag;
            }

            bool SelectItemDialog.IController.OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
            {
                // A queued interaction needs both a click on Accept and an earlier choice. Any
                // other option, or Accept with no row chosen, falls through to return true without
                // queuing anything.
                if ((option == SelectItemDialog.Option.ACCEPT) && (mChosenEquipmentCatalog != null))
                {
                    GameObject actor = mActorRef.Get();
                    GameObject target = mTargetRef.Get();
                    if ((actor != null) && (target != null))
                    {
                        InteractionData data = new InteractionData(actor, target, Interaction.InteractionPriority.USER_DIRECTED);
                        EquipItemFromStorage.EquipItemFromStorageInteraction interaction = 
                            mDef.Continuation.CreateAndSetupInstance(data) as EquipItemFromStorage.EquipItemFromStorageInteraction;
                        interaction.ChosenEquipCatalog = mChosenEquipmentCatalog;
                        // The new interaction goes next on the actor's queue at user-directed
                        // priority, aimed at the target the dialog was opened for.
                        actor.GetComponent<InteractionQueueComponent>().AddNext(interaction, true);
                    }
                }

                return true;
            }

            void SelectItemDialog.IController.OnSortChanged(SelectItemDialog dialog)
            {
            }

            void SelectItemDialog.IController.PopulateDialog(SelectItemDialog dialog)
            {
                foreach (var pair in Services.InventoryManager.GetCanonicalsInInventory(InventoryItemType.EQUIPMENT))
                {
                    CatalogInfo catalog = pair.Key;
                    int itemCount = pair.Value;
                    // The count column shows how many of that equipment are held. The catalog
                    // itself becomes the row tag, which MarkItemAsChosen later casts back.
                    dialog.AddItem(catalog.Icon, Localization.LocalizeString(catalog.Name), Localization.LocalizeString(catalog.Description), itemCount.ToString(), catalog);
                }
            }

            void SelectItemDialog.IController.SetupLabels(SelectItemDialog dialog)
            {
                // Each label is localized from the strings set on the definition.
                dialog.CountColumnTitleLabel.text = Localization.LocalizeString(mDef.DialogCountColumnTitleLabel);
                dialog.ItemColumnTitleLabel.text = Localization.LocalizeString(mDef.DialogItemColumnTitleLabel);
                dialog.Title.text = Localization.LocalizeString(mDef.DialogTitle);
                dialog.AcceptButtonData.ButtonText.text = Localization.LocalizeString(mDef.DialogAcceptButtonText);
            }
        }
    }
}
