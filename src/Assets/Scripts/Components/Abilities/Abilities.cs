/*
 * Defines the inventory cost that abilities check, consume, refund and show in tooltips, a
 * paint-colour ability, and the mouse-driven target picker that other abilities plug into.
 * AbilityCostTuning reads and changes counts only through Services.InventoryManager, and each of
 * its passes handles item-type costs before catalog costs. SetPaintColorAbility opens a selection
 * dialog. The dialog's controller previews a colour on the user's PaintableComponent as rows are
 * chosen and saves it only on accept. TargetSelector is built from an ability and its user, gets
 * its cursors from Start, raycasts on each Update and hands the last valid hit to the ability on
 * Finalize.
 */
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using System;
using UnityEngine;
using UnityEngine.Localization;
using static Assets.Scripts.Components.Building.PaintableComponent;
using static Assets.Scripts.UI.Widgets.Dialog.SelectItemDialog;
using static UnityEngine.UI.GridLayoutGroup;
using static Utils;

namespace Assets.Scripts.Components.Abilities
{
    [Serializable]
    public class CatalogReplacement
    {
        public CatalogInfo OriginalCatalog;
        public CatalogInfo ReplacementCatalog;
    }

    [Serializable]
    public class GameObjectReplacement
    {
        public GameObject Original;
        public GameObject Replacement;
    }

    /// <summary>
    /// Cost of using an ability, split into counts per item type and counts per specific catalog
    /// entry. Either array may be null or empty, and an empty array counts as free.
    /// </summary>
    [Serializable]
    public class AbilityCostTuning
    {
        public ItemCountPair[] ItemCosts;
        public CatalogDataIntPair[] CatalogCosts;

        /// <summary>
        /// True only when the current inventory covers every item-type cost and every catalog cost.
        /// The catalog check is skipped once an item-type cost fails.
        /// </summary>
        public bool AreCostsMet()
        {
            return this.AreItemCostsMet() && this.AreCatalogCostsMet();
        }

        private bool AreItemCostsMet()
        {
            if (this.ItemCosts == null || this.ItemCosts.Length == 0)
            {
                return true;
            }
            bool meetsCost = true;
            // Stops at the first cost the inventory can't cover. For example, a cost of 5 with 4
            // in stock makes the whole check false.
            foreach (ItemCountPair itemCost in this.ItemCosts)
            {
                if (Services.InventoryManager.GetCount(itemCost.ItemType) < itemCost.Count)
                {
                    meetsCost = false;
                    break;
                }
            }
            return meetsCost;
        }

        private bool AreCatalogCostsMet()
        {
            if (this.CatalogCosts == null || this.CatalogCosts.Length == 0)
            {
                return true;
            }
            bool meetsCost = true;
            foreach (CatalogDataIntPair catalogCost in this.CatalogCosts)
            {
                if (Services.InventoryManager.GetCount(catalogCost.CatalogInfo) < catalogCost.Value)
                {
                    meetsCost = false;
                    break;
                }
            }
            return meetsCost;
        }

        /// <summary>
        /// Checks all costs first and removes nothing unless every cost is met, so a false return
        /// leaves the inventory unchanged. On success, item-type costs are removed before catalog
        /// costs.
        /// </summary>
        public bool ConsumeCost()
        {
            if (!this.AreCostsMet())
            {
                return false;
            }
            
            this.ConsumeItemCost();
            this.ConsumeCatalogCost();
            return true;
        }

        private void ConsumeCatalogCost()
        {
            if (this.CatalogCosts != null && this.CatalogCosts.Length != 0)
            {
                foreach (CatalogDataIntPair catalogCost in this.CatalogCosts)
                {
                    Services.InventoryManager.RemoveCanonical(catalogCost.CatalogInfo, catalogCost.Value);
                }
            }
        }

        private void ConsumeItemCost()
        {
            if (this.ItemCosts != null && this.ItemCosts.Length != 0)
            {
                foreach (ItemCountPair itemCost in this.ItemCosts)
                {
                    Services.InventoryManager.RemoveItemType(itemCost.ItemType, itemCost.Count);
                }
            }
        }

        /// <summary>
        /// Gives costs back times-fold; for example, a cost of 3 with times 2 adds 6. Item-type
        /// costs come back as that type's representative catalog item and are skipped when the type
        /// has none.
        /// </summary>
        public void RefundCost(int times = 1)
        {
            if (this.ItemCosts != null && this.ItemCosts.Length != 0)
            {
                foreach (ItemCountPair itemCost in ItemCosts)
                {
                    CatalogInfo catalog = CatalogInfo.GetRepresentativeInventoryItem(itemCost.ItemType);
                    if (catalog != null)
                    {
                        Services.InventoryManager.AddItem(catalog, itemCost.Count * times);
                    }
                }
            }

            if (this.CatalogCosts != null && this.CatalogCosts.Length != 0)
            {
                foreach (CatalogDataIntPair costData in this.CatalogCosts)
                {
                    Services.InventoryManager.AddItem(costData.CatalogInfo, costData.Value * times);
                }
            }
        }

        /// <summary>
        /// Fills at most three stat slots, with item-type costs first and catalog costs after, each
        /// showing its count and icon. Entries past the third are dropped, so two item costs and
        /// two catalog costs show both item costs and only the first catalog cost. With
        /// checkInventory, a count is wrapped as an error when the inventory holds less than the
        /// cost. Without it, the compared count equals the cost, so nothing is wrapped.
        /// </summary>
        public void SetTooltipStats(ModelShark.TooltipTrigger tooltip, bool checkInventory)
        {
            int index = 0;

            // item costs
            if (this.ItemCosts != null)
            {
                foreach (ItemCountPair itemCost in this.ItemCosts)
                {
                    if (index >= 3)
                    {
                        break;
                    }

                    if (index == 0)
                    {
                        // StatsSection is switched on with the first filled slot and is never
                        // switched off here. With no costs, its state is left as the tooltip had
                        // it.
                        tooltip.TurnSectionOn("StatsSection");
                    }

                    // Slot names are one-based, so index 0 fills Stat1.
                    string statTitle = "Stat" + (index+1).ToString();
                    int itemCount = checkInventory ? Services.InventoryManager.GetCount(itemCost.ItemType) : itemCost.Count;
                    string text = (itemCount >= itemCost.Count) ? ((int)(itemCost.Count)).ToString() : Localization.WrapErrorString(((int)(itemCost.Count)).ToString());

                    tooltip.TurnSectionOn(statTitle);
                    tooltip.SetText(statTitle, text);

                    CatalogInfo catalog = CatalogInfo.GetRepresentativeInventoryItem(itemCost.ItemType);
                    tooltip.SetImage(statTitle + "Icon", catalog.Icon);
                    index++;
                }
            }

            // catalog costs
            if (this.CatalogCosts != null)
            {
                foreach (CatalogDataIntPair costData in this.CatalogCosts)
                {
                    if (index >= 3)
                    {
                        break;
                    }

                    if (index == 0)
                    {
                        tooltip.TurnSectionOn("StatsSection");
                    }

                    string statTitle = "Stat" + (index+1).ToString();

                    tooltip.TurnSectionOn(statTitle);

                    int value = costData.Value;
                    int invCount = checkInventory ? Services.InventoryManager.GetCount(costData.CatalogInfo) : costData.Value;
                    string text = (invCount >= costData.Value) ? ((int)(value)).ToString() : Localization.WrapErrorString(((int)(value)).ToString());

                    tooltip.SetText(statTitle, text);
                    tooltip.SetImage(statTitle + "Icon", costData.CatalogInfo.Icon);

                    index++;
                }
            }

            // turn off remaining sections
            for (int i=index; i < 3; i++)
            {
                // Hides the slots from the first unfilled index onward, so a single cost hides
                // Stat2 and Stat3.
                tooltip.TurnSectionOff("Stat" + (i + 1).ToString());
            }
        }
    }

    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/Set Paint Color", order = 1)]
    public class SetPaintColorAbility : AbilityAssetDefinition
    {
        public PaintPartType PartType;
        public SelectItemDialog.Tuning DialogTuning;
        public Sprite ColorUISprite;

        /// <summary>
        /// Usable on any object that is not constructable, and on a constructable one only once its
        /// construction is complete.
        /// </summary>
        public override bool CanBeUsed(GameObject user)
        {
            IConstructableObject constructableObject = user.GetComponent<IConstructableObject>();
            return constructableObject == null || constructableObject.IsConstructionComplete();
        }

        /// <summary>
        /// Only opens the colour dialog and reports success at once; any colour is saved later by
        /// the dialog controller.
        /// </summary>
        public override bool FinalizeUse(GameObject user)
        {
            Services.UI.ShowItemDialog(new SelectColorController(user, PartType, ColorUISprite, DialogTuning));
            return true;
        }

        // Code for the select color dialog controller.
        private class SelectColorController : SelectItemDialog.IController
        {   
            private GameObject mUser;
            /// <summary>
            /// Reference name of the last row chosen in the dialog, set by MarkItemAsChosen.
            /// </summary>
            private string mSelectedValue;
            private PaintPartType mPartType;
            private SelectItemDialog.Tuning mTuning;
            private Sprite mDefaultSprite;
            
            public SelectColorController(GameObject user, PaintPartType partType, Sprite defaultSprite, SelectItemDialog.Tuning tuning)
            {
                this.mUser = user;
                this.mPartType = partType;
                this.mTuning = tuning;
                this.mDefaultSprite = defaultSprite;
            }

            public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
            {
                return true;
            }

            /// <summary>
            /// Row tags are the colours' reference names, so the tag is kept as a string and shown
            /// as a preview on the part without being saved.
            /// </summary>
            public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
            {
                this.mSelectedValue = tag as string;
                this.mUser.GetComponent<PaintableComponent>().PreviewColor(this.mPartType, this.mSelectedValue);
            }

            /// <summary>
            /// Saves the chosen colour only when ACCEPT is pressed, while ApplyColors is called
            /// whichever option was pressed.
            /// </summary>
            public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
            {
                PaintableComponent paintableComponent = this.mUser.GetComponent<PaintableComponent>();
                if (option == SelectItemDialog.Option.ACCEPT)
                {
                    paintableComponent.SavePaintColor(this.mPartType, this.mSelectedValue);
                }

                paintableComponent.ApplyColors();
                return true;
            }

            public void OnSortChanged(SelectItemDialog dialog)
            {
            }

            /// <summary>
            /// Adds one row per valid colour of the part, tinted with that colour and tagged with
            /// its reference name. It then selects the row whose tag equals the part's current
            /// colour. A part with no paint info gets no rows.
            /// </summary>
            public void PopulateDialog(SelectItemDialog dialog)
            {
                PaintableComponent paintableComponent = this.mUser.GetComponent<PaintableComponent>();
                PaintablePart partInfo = paintableComponent.GetPaintInfo(this.mPartType);

                if (partInfo != null)
                {
                    foreach (ColorSetTuning.ColorData data in partInfo.PossibleColors.ValidColors)
                    {
                        dialog.AddItem(this.mDefaultSprite, data.Color, Localization.LocalizeString(data.DisplayName), string.Empty, string.Empty, data.RefName, ItemDialogRow.InteractionType.Interactable);
                    }
                }

                string selected = paintableComponent.GetCurrentColor(this.mPartType);

                // The flag is turned off only for this initial selection and turned back on
                // afterwards, so highlighting the current colour is not treated as a choice.
                dialog.MarkAsChosenOnSelectChange = false;
                dialog.TrySelectItemWithTag(selected);
                dialog.MarkAsChosenOnSelectChange = true;
            }

            public void SetupLabels(SelectItemDialog dialog)
            {
                this.mTuning.SetupDialog(dialog);
            }
        }
    }

    /// <summary>
    /// Drives target picking for an ability. It swaps the cursor between a valid and an invalid
    /// texture as the mouse moves over objects, and on Finalize passes the target and hit point to
    /// the ability.
    /// </summary>
    public class TargetSelector : InstructionDialog.InstructionProvider
    {
        /// <summary>
        /// Contract an ability meets to be picked through TargetSelector. The cursor getters may
        /// return null to fall back to the defaults given to Start.
        /// </summary>
        public interface ITargetSelectAbility
        {
            bool CanTarget(GameObject user, GameObject mouseover, Vector3 location);
            void SelectTargetAndFinalize(GameObject user, GameObject target, Vector3 location);
            Texture2D GetValidTargetCursor(GameObject user);
            Texture2D GetInvalidTargetCursor(GameObject user);
            bool CanBeUsed(GameObject user);
            string GetLocalizedName(GameObject user = null);
        }

        protected ITargetSelectAbility mAbility;
        protected GameObject mUser;
        /// <summary>
        /// Result of the last Update. It starts false, which matches the invalid cursor that Start
        /// sets.
        /// </summary>
        protected bool mValidTarget;
        protected GameObject mTarget;
        protected Vector3 mTargetLocation = Vector3.zero;

        private int mLayerMask = -1;
        private Texture2D mCursorValid;
        private Texture2D mCursorInvalid;
        private CursorMode mCursorMode;

        private string mLocalizedInstructionDesc;
        private string mLocalizedInstructionTitle;
        
        public bool AllowUserRotation { get { return false; } }
        public bool AddToEscStack { get { return false; } }
        public bool Cancellable { get { return true; } }
        public bool InstructionsSet { get; private set; }

        /// <summary>
        /// A layerMask of 0, the default, is replaced by the interactable layer mask, since a zero
        /// mask would make the raycast hit nothing.
        /// </summary>
        public TargetSelector(ITargetSelectAbility ability, GameObject user, int layerMask = 0)
        {
            this.mAbility = ability;
            this.mUser = user;
            this.mLayerMask = (layerMask == 0) ? global::Utils.LayersMasks.InteractableMask : layerMask;
        }

        /// <summary>
        /// Resolves both strings now, with the ability's localized name as the format argument, and
        /// sets InstructionsSet. GetTitle and GetInstructions return null until this runs.
        /// </summary>
        public void SetInstructions(LocalizedString titleKey, LocalizedString descKey)
        {
            this.InstructionsSet = true;
            this.mLocalizedInstructionTitle = Localization.LocalizeString(titleKey, mAbility.GetLocalizedName());
            this.mLocalizedInstructionDesc = Localization.LocalizeString(descKey, mAbility.GetLocalizedName());
        }

        /// <summary>
        /// Sets the two cursors that Update switches between, preferring the ability's own textures
        /// over the defaults. It starts on the invalid cursor because no target has been tested
        /// yet.
        /// </summary>
        public void Start(Texture2D defaultValid, Texture2D defaultInvalid)
        {
            this.mCursorValid = this.mAbility.GetValidTargetCursor(mUser) ?? defaultValid;
            this.mCursorInvalid = this.mAbility.GetInvalidTargetCursor(mUser) ?? defaultInvalid;
            Cursor.SetCursor(this.mCursorInvalid, Vector2.zero, mCursorMode);
        }

        public void Cancel()
        {
            ClearCursor();
        }

        public virtual StateType GetReturnToState()
        {
            return StateType.IN_WORLD;
        }

        public void ClearCursor()
        {
            Cursor.SetCursor(null, Vector2.zero, mCursorMode);
        }

        /// <summary>
        /// Casts a ray up to 100 units from the camera through the mouse, on the selector's layer
        /// mask, and asks the ability whether the hit object and point are a valid target. On a
        /// miss, the previous target and point stay stored but validity becomes false. The cursor
        /// is set only when validity changes, not every frame.
        /// </summary>
        public void Update()
        {
            RaycastHit hit;
            bool validTarget = false;
            if (Physics.Raycast(Services.UI.MainCamera.ScreenPointToRay(Input.mousePosition), out hit, 100, mLayerMask))
            {
                mTargetLocation = hit.point;
                mTarget = hit.collider.gameObject;
                validTarget = mAbility.CanTarget(mUser, mTarget, mTargetLocation);
            }

            if (validTarget != mValidTarget)
            {
                mValidTarget = validTarget;
                Cursor.SetCursor(mValidTarget ? mCursorValid : mCursorInvalid, Vector2.zero, mCursorMode);
            }
        }

        /// <summary>
        /// Succeeds only if the last Update found a valid target and the ability is still usable.
        /// The cursor is reset before the ability runs.
        /// </summary>
        public virtual bool Finalize(bool isRightClick)
        {
            if (mValidTarget && mAbility.CanBeUsed(mUser))
            {
                Cursor.SetCursor(null, Vector2.zero, mCursorMode);
                mAbility.SelectTargetAndFinalize(mUser, mTarget, mTargetLocation);
                return true;
            }
            return false;
        }

        public string GetInstructions()
        {
            return this.mLocalizedInstructionDesc;
        }

        public void Rotate(int direction)
        {
        }

        /// <summary>
        /// Routes the cancel button through the target-select state's Esc handling, and does
        /// nothing if the UI is in another state.
        /// </summary>
        public void OnCancelButtonClicked()
        {
            InTargetSelectState targetSelectState = Services.UI.GetCurrentState() as InTargetSelectState;
            if (targetSelectState != null)
            {
                targetSelectState.OnEsc();
            }
        }

        public string GetTitle()
        {
            return this.mLocalizedInstructionTitle;
        }
    }

}
