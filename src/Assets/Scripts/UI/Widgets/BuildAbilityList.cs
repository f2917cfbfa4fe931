/*
 * Lists, as ItemDialogRow rows, the place-object abilities of one build category or two, for a
 * BuildPanel tab, and serves as those rows' dialog owner. UpdateList fetches abilities from
 * Services.Town and fills pooled rows. It keeps the selection by index and turns
 * NewItemsAvailableIndicator on when any listed ability is new. Selecting a row stops any
 * placement running in InBuildState, hands the ability to the owner panel, and marks it viewed.
 * Hovering fills the owner's details popup. SetOwner must run before UpdateList, selection or
 * hover, because all of them dereference mOwner.
 */
using UnityEngine;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using System.Collections.Generic;
using Assets.Scripts.UI.StateMachine;
using static Assets.Scripts.UI.StateMachine.InBuildState;
using Assets.Scripts.UI.Widgets.Dialog;

namespace Assets.Scripts.UI.Widgets
{
    public class BuildAbilityList : MonoBehaviour, ItemDialogRow.IDialogOwner
    {
        private BuildPanel mOwner;
        private List<ItemDialogRow> mRows = new List<ItemDialogRow>();
        /// <summary>
        /// Index of the selected row in mRows, and so in the fetched ability list; -1 means none.
        /// The selection is kept by position, so if the list changes order, whatever ability lands
        /// at this index becomes selected.
        /// </summary>
        private int mSelectedIndex = -1;

        public ItemDialogRow ItemRowPrefab;
        public Transform ItemRowContainer;
        public BuildCategory Category;
        public BuildCategory Category2;
        public GameObject NewItemsAvailableIndicator;
        private UserlessPlaceObjectAbility mSelectedAbility;

        public bool ShouldToggleSelect
        {
            get { return false; }
        }

        private void Awake()
        {

        }

        public void SetOwner(BuildPanel owner)
        {
            mOwner = owner;
        }

        public bool CanAddSelected(ItemDialogRow row)
        {
            return true;
        }

        public void OnItemDeselected(ItemDialogRow row)
        {
        }

        /// <summary>
        /// Walks every row: the clicked row becomes the selection and the others are deselected.
        /// The indicator is recomputed only from the other rows, because the clicked ability is
        /// marked viewed here. Example: if the clicked ability was the only new one, the indicator
        /// turns off.
        /// </summary>
        public void OnItemSelected(ItemDialogRow row)
        {
            bool showNewItemsIndicator = false;

            for (int i = 0; i < mRows.Count; ++i)
            {
                ItemDialogRow itemRow = mRows[i];
                UserlessPlaceObjectAbility itemAbility = itemRow.ItemTag as UserlessPlaceObjectAbility;

                if (itemRow == row)
                {
                    mSelectedIndex = i;
                    mSelectedAbility = itemAbility;
                    row.NameText.text = mSelectedAbility.GetLocalizedName();

                    var state = Services.UI.GetCurrentState() as InBuildState;
                    if (state != null)
                    {
                        // Ends any placement already in progress before the owner panel receives
                        // the newly selected ability.
                        state.StopPlacing(true);
                    }

                    mOwner.UpdateSelectedAbility(mSelectedAbility);
                    Services.Town.MarkAbilityViewed(mSelectedAbility.AssetPath);
                }
                else
                {
                    itemRow.Deselect();

                    if (itemAbility != null && Services.Town.IsAbilityNew(itemAbility.AssetPath))
                    {
                        showNewItemsIndicator = true;
                    }
                }
            }

            NewItemsAvailableIndicator.SetActive(showNewItemsIndicator);
        }

        public void UpdateList()
        {
            // Category2 equal to Unknown means the tab shows a single category.
            List<UserlessPlaceObjectAbility> abilities = Services.Town.GetBuildAbilities(Category);
            if (Category2 != BuildCategory.Unknown)
            {
                abilities.AddRange(Services.Town.GetBuildAbilities(Category2));
            }

            bool newItemsAvailable = false;

            ItemDialogRow row;
            int i = 0;
            if (null != abilities)
            {
                for (; i < abilities.Count; ++i)
                {
                    // With 4 abilities and 2 existing rows, the rows for i = 2 and 3 are
                    // instantiated, told this list owns them, and pooled.
                    if (mRows.Count < i + 1)
                    {
                        row = Instantiate(ItemRowPrefab, ItemRowContainer);
                        row.SetOwner(this);
                        mRows.Add(row);
                    }
                    else
                    {
                        row = mRows[i];
                    }

                    UserlessPlaceObjectAbility itemDef = abilities[i];
                    // Abilities not yet learned are still listed, but their rows are Disabled
                    // rather than Interactable.
                    bool learned = itemDef.HasBeenLearned(null);
                    string name = itemDef.GetLocalizedName();

                    if (Services.Town.IsAbilityNew(itemDef.AssetPath))
                    {
                        newItemsAvailable = true;
                    }

                    row.SetData(
                        itemDef.Icon,
                        Color.white,
                        name,
                        itemDef.GetTooltipDescription(),
                        count: null, tag: itemDef,
                        interactionState: learned ? ItemDialogRow.InteractionType.Interactable : ItemDialogRow.InteractionType.Disabled
                    );

                    row.gameObject.SetActive(true);

                    // Reapplies the remembered selection after a rebuild. The owner is updated
                    // only when this tab is the one currently shown, so a hidden tab does not
                    // override the panel's selected ability.
                    if (i == mSelectedIndex)
                    {
                        mSelectedAbility = itemDef;
                        if (mOwner.IsCurrentlySelectedTab(this))
                        {
                            mOwner.UpdateSelectedAbility(mSelectedAbility);
                        }
                    }
                    else
                    {
                        row.Deselect();
                    }
                }
            }

            NewItemsAvailableIndicator.SetActive(newItemsAvailable);

            // Hides rows left over from a longer earlier list; their ItemTag still holds the old
            // ability.
            for (; i < mRows.Count; ++i)
            {
                mRows[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only active rows are checked, so hidden pooled rows with stale tags are ignored. The
        /// loop stops at the first new ability it finds.
        /// </summary>
        private void UpdateNewItemsAvailable()
        {
            bool showNewItemsIndicator = false;

            foreach (ItemDialogRow row in mRows)
            {
                if (row.gameObject.activeInHierarchy)
                {
                    UserlessPlaceObjectAbility itemAbility = row.ItemTag as UserlessPlaceObjectAbility;
                    if (itemAbility != null && Services.Town.IsAbilityNew(itemAbility.AssetPath))

                    {
                        showNewItemsIndicator = true;
                        break;
                    }
                }
            }

            NewItemsAvailableIndicator.SetActive(showNewItemsIndicator);
        }

        public void OnItemMouseOver(ItemDialogRow row)
        {
            if (mOwner.DetailsPopup != null)
            {
                // A null row means the pointer left the rows, so the popup is hidden.
                if (row == null)
                {
                    mOwner.DetailsPopup.gameObject.SetActive(false);
                    return;
                }
                
                UserlessPlaceObjectAbility placeObjectAbility = row.ItemTag as UserlessPlaceObjectAbility;

                if (mOwner.DetailsPopup.CenterOverAbility)
                {
                    mOwner.DetailsPopup.transform.position = row.transform.position;
                }
                
                
                mOwner.DetailsPopup.SetAbility(placeObjectAbility);

                mOwner.DetailsPopup.gameObject.SetActive(true);

                // Rechecked only while the indicator is on; an indicator that is off stays off
                // until UpdateList or a selection sets it again.
                if (NewItemsAvailableIndicator.activeInHierarchy)
                {
                    UpdateNewItemsAvailable();
                }
            }
        }

    }
}
