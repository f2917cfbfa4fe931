/*
 * A reusable dialog shows rows (icon, name, description, count and a tag object) in a scroll view
 * and keeps count of how many are selected. A pluggable IController sets the labels, fills the
 * rows, receives the chosen tags and decides what each option button does. The caller sets a
 * controller and then calls Show, which clears the rows, asks the controller for labels, activates
 * the dialog, asks the controller to populate it and pushes it on the escape stack. Rows are never
 * destroyed: ClearItems hides them and GetOrAddItem reuses them in sibling order. On an option
 * click, the tag of every active selected row is reported through MarkItemAsChosen before the
 * controller's OnOptionButtonClicked runs, and a true result closes the dialog. Three controllers
 * follow: one picks a saved library character from the export directory, one picks owners for an
 * ownable object, and one picks a trait for a single slot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.ThumbnailService;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    public class SelectItemDialog : MonoBehaviour, IDialog, IEscStackElement, ItemDialogRow.IDialogOwner
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI ItemColumnTitleLabel;
        public TextMeshProUGUI CountColumnTitleLabel;

        /// <summary>
        /// ClearItems resets this to 1, so Show wipes any earlier value; a controller has to call
        /// SetMaxSelectableAtOnce from inside PopulateDialog or after Show.
        /// </summary>
        public int MaxSelectableAtOnce
        {
            get { return mMaxSelectableAtOnce; }
        }

        public ItemDialogRow ItemRowPrefab;
        public GameObject ScrollViewContentPanel;

        public ButtonOptionPair[] OptionButtons;
        /// <summary>
        /// Stays null until Awake finds an OptionButtons entry of type ACCEPT; Tuning.SetupDialog
        /// dereferences it without checking.
        /// </summary>
        public ButtonOptionPair AcceptButtonData
        {
            get { return mAcceptButtonOptionPair; }
        }

        /// <summary>
        /// Close resets all three flags to false, so each use of the dialog has to set them again.
        /// </summary>
        public bool AutoAcceptOnSelect { get; set; }
        public bool AutoAcceptOnDeselect { get; set; }
        public bool MarkAsChosenOnSelectChange { get; set; }

        /// <summary>
        /// SetMaxSelectableAtOnce clears this when more than one row may be selected, and
        /// ShouldToggleSelect passes its inverse to the rows; only Close sets it back to true.
        /// </summary>
        public bool ForceOneSelectedAlways = true;

        public ColumnDefinition[] Columns;
        public int DefaultSortColumnIndex;
        /// <summary>
        /// Null when no column is the current sort column, for example when DefaultSortColumnIndex
        /// points at a column that has no sort button.
        /// </summary>
        public string CurrentlySelectedColumnId
        {
            get { return mCurrentlySelectedColumn != null ? mCurrentlySelectedColumn.ColumnId : null; }
        }
        public bool ShouldSortAscending
        {
            get
            {
                return mCurrentlySelectedColumn != null && mCurrentlySelectedColumn.SortAscending;
            }
        }
        public bool ShouldToggleSelect
        {
            get { return !ForceOneSelectedAlways; }
        }
        public Sprite SortAscendingIcon;
        public Sprite SortDescendingIcon;

        /// <summary>
        /// An option is matched against ButtonOptionPair.OptionType, both in Awake and in
        /// EnabledOption.
        /// </summary>
        public enum Option
        {
            CLOSE = 0,
            ACCEPT = 1,
            SAVE = 9,
            DELETE = 10
        }

        [Serializable]
        public class Tuning
        {
            public LocalizedString Title;
            public LocalizedString ItemColumnName;
            public LocalizedString CountColumnName;
            public LocalizedString AcceptText;

            /// <summary>
            /// CountColumnName and AcceptText are optional and are skipped when empty, so the
            /// labels already there stay; the title and item column name are always overwritten.
            /// </summary>
            public void SetupDialog(SelectItemDialog dialog)
            {
                if (!CountColumnName.IsEmpty)
                    dialog.CountColumnTitleLabel.text = Localization.LocalizeString(CountColumnName);

                dialog.ItemColumnTitleLabel.text = Localization.LocalizeString(ItemColumnName);
                dialog.Title.text = Localization.LocalizeString(Title);
                if (!AcceptText.IsEmpty)
                    dialog.AcceptButtonData.ButtonText.text = Localization.LocalizeString(AcceptText);
            }
        }

        /// <summary>
        /// DefaultEnabled sets the button's visibility in Awake, and Close restores it after
        /// EnabledOption has changed it.
        /// </summary>
        [Serializable]
        public class ButtonOptionPair
        {
            public Option OptionType;
            public Button LinkedButton;
            public TextMeshProUGUI ButtonText;
            [DefaultValue(true)]
            public bool DefaultEnabled = true;
        }

        [Serializable]
        public class ColumnDefinition
        {
            public string ColumnId;
            public Button ColumnSortButton;
            public TextMeshProUGUI ColumnLabel;

            /// <summary>
            /// This is a plain auto property, so Unity does not serialize it; Awake starts every
            /// column that has a sort button at ascending.
            /// </summary>
            public bool SortAscending
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Goes up when a row is selected or when an added row is already selected, goes down on
        /// deselect, and ClearItems sets it to zero; CanAddSelected compares it to the maximum.
        /// </summary>
        private int mNumSelected;
        private int mMaxSelectableAtOnce = 1;
        private Button mAcceptButton;
        private ButtonOptionPair mAcceptButtonOptionPair;
        private string mDefaultAcceptText;
        private string mAcceptText;
        /// <summary>
        /// Counts the rows handed out since the last ClearItems, which also makes it the position
        /// of the next child to reuse.
        /// </summary>
        private int mItemCount = 0;

        private SelectItemDialog.IController mController;

        private ColumnDefinition mCurrentlySelectedColumn;

        /// <summary>
        /// Stays null until EnabledOption turns on a button; Close uses a non-null list as the sign
        /// that the buttons need to go back to their defaults.
        /// </summary>
        private List<Option> mEnabledOptions;

        private void Awake()
        {
            for (int i = 0; i < OptionButtons.Length; ++i)
            {
                ButtonOptionPair option = OptionButtons[i];
                // The lambda captures the per-iteration local option rather than i, so each button
                // reports its own option type.
                option.LinkedButton.onClick.AddListener(() =>
                {
                    OnOptionButtonClicked(option.OptionType);
                });

                // If more than one entry is ACCEPT, the last one becomes the accept button, and
                // its label at Awake time is kept as the default text that Close restores.
                if (option.OptionType == Option.ACCEPT)
                {
                    mAcceptButton = option.LinkedButton;
                    mAcceptButtonOptionPair = option;
                    mDefaultAcceptText = option.ButtonText.text;
                }

                option.LinkedButton.gameObject.SetActive(option.DefaultEnabled);
            }

            if (Columns != null && Columns.Length > 0)
            {
                for (int i = 0; i < Columns.Length; ++i)
                {
                    ColumnDefinition column = Columns[i];

                    // Columns without a sort button get no listener and no direction, so they can
                    // never become the current sort column, even at DefaultSortColumnIndex.
                    if (column.ColumnSortButton != null)
                    {
                        column.ColumnSortButton.onClick.AddListener(() =>
                        {
                            OnColumnSortRequested(column);
                        });

                        column.SortAscending = true;

                        if (i == DefaultSortColumnIndex)
                        {
                            mCurrentlySelectedColumn = column;
                            column.ColumnSortButton.image.enabled = true;
                        }
                        else
                        {
                            column.ColumnSortButton.image.enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raising the limit above 1 lets rows toggle; lowering it back to 1 leaves
        /// ForceOneSelectedAlways false. For example, after a limit of 3, ClearItems sets the limit
        /// to 1 but toggling stays on until Close.
        /// </summary>
        public void SetMaxSelectableAtOnce(int max)
        {
            mMaxSelectableAtOnce = max;

            if (max > 1)
            {
                ForceOneSelectedAlways = false;
            }
        }

        /// <summary>
        /// Swapping one live controller for another sends CLOSE to the old one and clears the rows
        /// first; passing null only detaches the controller and does not notify it.
        /// </summary>
        public void SetController(IController controller)
        {

            if (mController != null && controller != null)
            { 
                Debug.LogError("Attempting to set new controller on select item dialog when old controller is still attached. This should never happening.");
                mController.OnOptionButtonClicked(this, Option.CLOSE);
                mController = null;
                ClearItems();
            }

            mController = controller;
        }

        /// <summary>
        /// The controller gets CLOSE and is dropped before anything else, so callbacks during the
        /// reset cannot reach it; the return value of CLOSE is ignored here.
        /// </summary>
        public void Close()
        {
            if (mController != null)
            {
                mController.OnOptionButtonClicked(this, Option.CLOSE);
                mController = null;
            }
            
            ClearItems();
            gameObject.SetActive(false);
            // The accept label is restored because Tuning.SetupDialog or EnabledOption(ACCEPT) may
            // have replaced it.
            if (mAcceptButton != null)
            {
                mAcceptButton.gameObject.SetActive(true);
                AcceptButtonData.ButtonText.text = mDefaultAcceptText;
            }

            // Buttons go back to their default visibility only when EnabledOption changed
            // something, and the list is cleared so that later EnabledOption calls work again.
            if (mEnabledOptions != null)
            {
                for (int i = 0; i < OptionButtons.Length; ++i)
                {
                    ButtonOptionPair option = OptionButtons[i];
                    option.LinkedButton.gameObject.SetActive(option.DefaultEnabled);
                }

                mEnabledOptions = null;
            }

            // Removing the dialog from the escape stack and resetting the flags here means a close
            // by Esc, by button or by a controller all end in the same state.
            UIService.RemoveFromEscStack(this);

            ForceOneSelectedAlways = true;
            AutoAcceptOnSelect = false;
            AutoAcceptOnDeselect = false;
            MarkAsChosenOnSelectChange = false;
        }

        /// <summary>
        /// Needs a controller; it refills the rows without touching labels, visibility or the
        /// escape stack.
        /// </summary>
        public void ManuallySetupDialogFromController()
        {
            ClearItems();
            mController.PopulateDialog(this);
        }

        public void ManuallyClearController()
        {
            mController = null;
            ClearItems();
        }

        /// <summary>
        /// Needs SetController first. ClearItems runs before PopulateDialog so the row count starts
        /// again at zero and old rows are reused from the top.
        /// </summary>
        public void Show()
        {
            ClearItems();
            mController.SetupLabels(this);
            gameObject.SetActive(true);
            
            mController.PopulateDialog(this);
            UIService.PushEscStack(this);
        }

        /// <summary>
        /// A repeated request for an option already enabled is ignored and keeps the first text; an
        /// option with no matching button changes nothing and creates no list.
        /// </summary>
        public void EnabledOption(Option desiredOption, string optionText)
        {
            if (mEnabledOptions != null && mEnabledOptions.Contains(desiredOption))
            {
                return;
            }
            
            for (int i = 0; i < OptionButtons.Length; ++i)
            {
                ButtonOptionPair option = OptionButtons[i];
                if (option.OptionType == desiredOption)
                {
                    option.LinkedButton.gameObject.SetActive(true);
                    option.ButtonText.text = optionText;
                    if (mEnabledOptions == null)
                    {
                        mEnabledOptions = new List<Option>();
                    }
                    mEnabledOptions.Add(desiredOption);
                    return;
                }
            }
        }

        /// <summary>
        /// Rows are only deactivated so GetOrAddItem can reuse them. Accept stays disabled until a
        /// selection enables it, and the selection limit goes back to 1.
        /// </summary>
        public void ClearItems()
        {
            foreach (Transform transform in ScrollViewContentPanel.transform)
            {
                transform.gameObject.SetActive(false);
            }

            if (mAcceptButton != null)
            {
                mAcceptButton.interactable = false;
            }
            SetMaxSelectableAtOnce(1);
            mNumSelected = 0;
            mItemCount = 0;
        }
        
        /// <summary>
        /// Forwards with a null icon and a null count; the row is added through the Sprite
        /// overload, which makes it interactable.
        /// </summary>
        public void AddIconlessItem(string name, string description, object tag, bool interactable = true)
        {
            AddItem(null, name, description, null, tag);
        }

        /// <summary>
        /// Uses a white tint, so the sprite shows in its own colours, and makes the row
        /// interactable.
        /// </summary>
        public void AddItem(Sprite icon, string name, string description, string count, object tag)
        {
            AddItem(icon, Color.white, name, description, count, tag, ItemDialogRow.InteractionType.Interactable);
        }

        /// <summary>
        /// Shows a sub-rectangle of a texture, set by uvRect. If the row reports itself selected
        /// after its data is set, it is counted and the controller decides whether accept is
        /// available for its tag.
        /// </summary>
        public void AddItem(Texture iconTexture, Rect uvRect, string name, string description, string count, object tag, ItemDialogRow.InteractionType interactionState)
        {
            ItemDialogRow item = GetOrAddItem();
            item.SetTextureData(iconTexture, uvRect, name, description, count, tag, interactionState);
            item.gameObject.SetActive(true);

            if (item.IsSelected)
            {
                mNumSelected++;
                if (mAcceptButton != null)
                {
                    mAcceptButton.interactable = mController.IsOptionEnabledForItem(tag, Option.ACCEPT);
                }
            }
        }

        /// <summary>
        /// Same counting as the texture overload. A selected row added later overwrites the accept
        /// state set by an earlier one.
        /// </summary>
        public void AddItem(Sprite icon,Color spriteColor, string name, string description, string count, object tag, ItemDialogRow.InteractionType interactionState)
        {
            ItemDialogRow item = GetOrAddItem();
            item.SetData(icon, spriteColor, name, description, count, tag, interactionState);
            item.gameObject.SetActive(true);

            if (item.IsSelected)
            {
                mNumSelected++;
                if (mAcceptButton != null)
                {
                    mAcceptButton.interactable = mController.IsOptionEnabledForItem(tag, Option.ACCEPT);
                }
            }
        }
        
        /// <summary>
        /// Reuses the child at the next position, or instantiates the prefab when there are too few
        /// children. Example: with 3 children after ClearItems, the first three calls reuse
        /// children 0 to 2 and the fourth instantiates a new row. The order of the rows is
        /// therefore the order of the AddItem calls.
        /// </summary>
        private ItemDialogRow GetOrAddItem()
        {
            mItemCount++;
            ItemDialogRow item;
            Transform parentTransform = ScrollViewContentPanel.transform;
            if (parentTransform.childCount < mItemCount)
            {
                item = Instantiate(ItemRowPrefab, parentTransform);
            }
            else
            {
                item = parentTransform.GetChild(mItemCount - 1).GetComponent<ItemDialogRow>();
            }

            // The owner is set again even on reused rows so that select and deselect callbacks
            // come back to this dialog.
            item.SetOwner(this);
            return item;
        }

        /// <summary>
        /// Equals is called on tag, so tag must not be null; boxed Guid or enum values compare by
        /// value. Only the first active, interactable match is selected, and the result tells
        /// whether one was found.
        /// </summary>
        public bool TrySelectItemWithTag(object tag)
        {
            foreach (Transform transform in ScrollViewContentPanel.transform)
            {
                ItemDialogRow item = transform.GetComponent<ItemDialogRow>();
                if (item.gameObject.activeSelf && item.Button.interactable)
                {
                    if (tag.Equals(item.ItemTag))
                    {
                        item.OnSelect();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Selects the first active, interactable row in sibling order and does nothing when there
        /// is none.
        /// </summary>
        public void SelectFirstInteractableItem()
        {
            if (ScrollViewContentPanel.transform.childCount > 0)
            {
                foreach (Transform transform in ScrollViewContentPanel.transform)
                {
                    ItemDialogRow item = transform.GetComponent<ItemDialogRow>();
                    if (transform.gameObject.activeSelf && item.Button.interactable)
                    {
                        item.OnSelect();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// With a limit of 1 this is always true, because OnItemSelected then deselects every other
        /// row; otherwise, for example with a limit of 3 and 3 selected, it returns false.
        /// </summary>
        public bool CanAddSelected(ItemDialogRow row)
        {
            return mMaxSelectableAtOnce == 1 || mNumSelected < mMaxSelectableAtOnce;
        }

        /// <summary>
        /// The accept state follows the tag of the row just selected, so in multi-select the most
        /// recent selection decides.
        /// </summary>
        public void OnItemSelected(ItemDialogRow row)
        {
            if (mAcceptButton != null)
            {
                mAcceptButton.interactable = mController.IsOptionEnabledForItem(row.ItemTag, Option.ACCEPT);
            }

            ++mNumSelected;

            // In single-select mode, every other row is deselected, hidden rows included.
            if (mMaxSelectableAtOnce == 1)
            {
                // single selection only, deselect all other items besides this one
                foreach (Transform transform in ScrollViewContentPanel.transform)
                {
                    ItemDialogRow item = transform.GetComponent<ItemDialogRow>();
                    if (item != null && item != row)
                    {
                        item.Deselect();
                    }
                }
            }

            // Reports the tag right away instead of waiting for an option button.
            if (MarkAsChosenOnSelectChange)
            {
                mController.MarkItemAsChosen(this, row.ItemTag);
            }

            // Goes through the same path as a click on accept, so the selected tags are marked and
            // the controller may close the dialog.
            if (AutoAcceptOnSelect && mAcceptButton.interactable)
            {
                OnOptionButtonClicked(Option.ACCEPT);
            }
        }

        public void OnItemDeselected(ItemDialogRow row)
        {
            --mNumSelected;

            // Runs only while accept is interactable, and accept keeps the state set by the last
            // selection.
            if (AutoAcceptOnDeselect && mAcceptButton.interactable)
            {
                OnOptionButtonClicked(Option.ACCEPT);
            }
        }

        /// <summary>
        /// Ignored without a controller. Tags are marked in sibling order, so a controller that
        /// stores one value keeps the last selected row. When the controller returns true, the
        /// reference is dropped before Close so that Close does not send an extra CLOSE; for
        /// example, the library controller returns false on DELETE and the dialog stays open.
        /// </summary>
        public void OnOptionButtonClicked(Option option)
        {
            if (mController != null)
            {
                foreach (Transform transform in ScrollViewContentPanel.transform)
                {
                    ItemDialogRow row = transform.GetComponent<ItemDialogRow>();
                    if (row.gameObject.activeSelf && row.IsSelected)
                    {
                        mController.MarkItemAsChosen(this, row.ItemTag);
                    }
                }

                if (mController.OnOptionButtonClicked(this, option))
                {
                    mController = null;
                    Close();
                }
            }
        }
        
        /// <summary>
        /// Collects the tags of active selected rows in sibling order; rows hidden by ClearItems
        /// are skipped even if they still report being selected.
        /// </summary>
        public List<object> GetSelectedItems()
        {
            List<object> selectedItems = new List<object>();
            
            foreach (Transform transform in ScrollViewContentPanel.transform)
            {
                ItemDialogRow row = transform.GetComponent<ItemDialogRow>();
                if (row != null && row.gameObject.activeSelf && row.IsSelected)
                {
                    selectedItems.Add(row.ItemTag);
                }
            }

            return selectedItems;
        }

        /// <summary>
        /// Clicking the current column flips its direction and swaps its icon. Clicking another
        /// column hides every other column's icon, shows the clicked one and starts it at
        /// ascending. Either way the controller is then asked to re-sort.
        /// </summary>
        public void OnColumnSortRequested(ColumnDefinition clickedColumn)
        {
            if (mCurrentlySelectedColumn == clickedColumn)
            {
                mCurrentlySelectedColumn.SortAscending = !mCurrentlySelectedColumn.SortAscending;
                mCurrentlySelectedColumn.ColumnSortButton.image.sprite = mCurrentlySelectedColumn.SortAscending ? SortAscendingIcon : SortDescendingIcon;
            }
            else
            {
                for (int i = 0; i < Columns.Length; ++i)
                {
                    ColumnDefinition column = Columns[i];

                    if (clickedColumn != column && column.ColumnSortButton != null)
                    {
                        column.ColumnSortButton.image.enabled = false;
                    }
                }

                mCurrentlySelectedColumn = clickedColumn;
                mCurrentlySelectedColumn.ColumnSortButton.image.enabled = true;
                mCurrentlySelectedColumn.SortAscending = true;
            }
            CallSortChanged();
        }

        /// <summary>
        /// Public so callers can ask for a re-sort; without a controller it does nothing.
        /// </summary>
        public void CallSortChanged()
        {
            if(mController != null)
            { 
                mController.OnSortChanged(this);
            }
        }

        #region Implementation of IEscStackElement

        /// <summary>
        /// Escape runs the full Close path, including CLOSE to the controller, and returns true.
        /// </summary>
        public bool OnEsc()
        {
            Close();
            return true;
        }

        #endregion

        #region Implementation of ItemDialogRow.IDialogOwner

        public void OnItemMouseOver(ItemDialogRow row)
        {
        }

        #endregion

        public DialogManager.Layer Layer
        {
            get { return DialogManager.Layer.Default; }
        }

        /// <summary>
        /// The controller fills the dialog through AddItem and can react to marked tags and sort
        /// changes; a true result from OnOptionButtonClicked closes the dialog.
        /// </summary>
        public interface IController
        {
            void MarkItemAsChosen(SelectItemDialog dialog, object tag);
            void PopulateDialog(SelectItemDialog dialog);
            bool OnOptionButtonClicked(SelectItemDialog dialog, Option option);
            bool IsOptionEnabledForItem(object tag, Option option);
            void SetupLabels(SelectItemDialog dialog);
            void OnSortChanged(SelectItemDialog dialog);
        }
    }

    /// <summary>
    /// Lists saved character files with their portraits. ACCEPT copies the chosen one onto an
    /// existing character instance, DELETE removes the file and lists again, and SAVE runs a
    /// callback while the dialog stays open.
    /// </summary>
    public class SelectLibraryCharacterDialogController : SelectItemDialog.IController
    {
        public delegate void SaveCharacterCallback();
        private CharacterInstanceComponent mCharInstance;
        private Dictionary<Guid, SerializedLibraryCharacter> mCharacterLibrary;
        private Dictionary<Guid, SavedThumbnail> mThumbnails;

        private SaveCharacterCallback mSaveCall;

        /// <summary>
        /// Row tags are Guid keys of mCharacterLibrary; this stays Guid.Empty until a row is
        /// marked.
        /// </summary>
        private Guid mSelectedCharacterId = Guid.Empty;

        public SelectLibraryCharacterDialogController(CharacterInstanceComponent selectedChar, SaveCharacterCallback saveCall)
        {
            mCharInstance = selectedChar;
            mSaveCall = saveCall;
        }

        public void SetupLabels(SelectItemDialog dialog)
        {

        }

        public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
        {
            mSelectedCharacterId = (Guid) tag;
        }

        /// <summary>
        /// The description is overwritten first because the stat, trait and visual updates that
        /// follow read from it.
        /// </summary>
        public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
        {
            if (option == SelectItemDialog.Option.ACCEPT)
            {
                SerializedLibraryCharacter selectedChar = mCharacterLibrary[mSelectedCharacterId];
                mCharInstance.Description.SimpleDescription.OverrideFromCustomizer(selectedChar.SimpleDescription);
                mCharInstance.Description.SimpleDescription.FullName = selectedChar.FullName;
                mCharInstance.Description.UpdateStatCompFromSimpleDescription();
                mCharInstance.Description.UpdateTraitCompFromSimpleDescription();
                mCharInstance.ApplyPartVisuals();
            }
            else if (option == SelectItemDialog.Option.DELETE)
            {
                try
                {
                    // File errors are logged rather than thrown. The list is then rebuilt from
                    // disk so the deleted entry disappears, and a false result keeps the dialog
                    // open.
                    SerializedLibraryCharacter libChar = mCharacterLibrary[mSelectedCharacterId];
                    if (libChar != null)
                    {
                        System.IO.File.Delete(libChar.FilePath);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed to delete library file. Error: " + ex);
                }

                dialog.ClearItems();
                PopulateDialog(dialog);
                return false;
            }
            else if (option == SelectItemDialog.Option.SAVE)
            {
                if (mSaveCall != null)
                {
                    mSaveCall();
                }

                return false;
            }

            // CLOSE and any other option fall through to true, which closes the dialog.
            return true;
        }

        /// <summary>
        /// Both dictionaries are rebuilt on each call. A missing directory gives an empty list, and
        /// only files whose extension is exactly ".ccc" are read.
        /// </summary>
        public void PopulateDialog(SelectItemDialog dialog)
        {
            mCharacterLibrary = new Dictionary<Guid, SerializedLibraryCharacter>();
            mThumbnails = new Dictionary<Guid, SavedThumbnail>();
            try
            {
                string exportDirectory = Utils.Constants.GetExportDirectoryPath();
                string[] exportFiles = null;
                if (System.IO.Directory.Exists(exportDirectory))
                {
                    exportFiles = System.IO.Directory.GetFiles(exportDirectory);
                }
                if (exportFiles != null)
                {
                    foreach (string file in exportFiles)
                    {
                        // A file that fails to open or deserialize is logged and skipped, so one
                        // bad file does not hide the others.
                        try
                        {
                            string extension = System.IO.Path.GetExtension(file);
                            if (".ccc".Equals(extension))
                            {
                                SerializedLibraryCharacter serializedLibChar;
                                System.IO.FileStream fileStream = System.IO.File.Open(file, System.IO.FileMode.Open);
                                // The File streaming context, the surrogate selector and the
                                // binder from the persistence service are handed to
                                // BinaryFormatter for reading the stored object graph.
                                var ccContext = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.File);
                                var ccSelector = new PersistenceSurrogateSelector(ccContext);
                                serializedLibChar = (SerializedLibraryCharacter)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(ccSelector, ccContext) { Binder = new PersistenceSerializationBinder() }.Deserialize(fileStream);
                                serializedLibChar.FilePath = file;
                                if (serializedLibChar != null)
                                {
                                    // Keyed by the stored GuidId, so when two files have the same
                                    // id, the one read later wins.
                                    mCharacterLibrary[serializedLibChar.GuidId] = serializedLibChar;
                                }
                                fileStream.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("File error while reading file : " + file + ". error:" + ex);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure outside the per-file handling returns before any row is added.
                Debug.LogError("Unable to load export files. error: " + e);
                return;
            }

            foreach (SerializedLibraryCharacter libChar in mCharacterLibrary.Values)
            {
                Guid guid = libChar.GuidId;
                // Makes one portrait texture per id; when there are no stored bytes, the new
                // thumbnail is left as created.
                if (!mThumbnails.ContainsKey(guid))
                {
                    mThumbnails[guid] = new SavedThumbnail(ThumbnailType.Portrait);
                    if (libChar.PortraitThumbnailBytes != null)
                    {
                        ImageConversion.LoadImage(mThumbnails[guid].ThumbnailTexture, libChar.PortraitThumbnailBytes);
                    }
                }

                // TimeStamp is taken as ticks, and the description shows the file name in
                // parentheses, then month/day/two-digit year with 24-hour time.
                DateTime date = new DateTime(libChar.TimeStamp);
                dialog.AddItem(mThumbnails[guid].ThumbnailSprite, libChar.FullName,
                    "(" + System.IO.Path.GetFileName(libChar.FilePath) + ") " + date.ToString("MM/dd/yy H:mm:ss"), null,
                    guid);
            }

            // Selecting the first row gives ACCEPT and DELETE a target right after each refresh.
            dialog.SelectFirstInteractableItem();
        }

        /// <summary>
        /// Every option is allowed for every character.
        /// </summary>
        public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
        {
            return true;
        }

        public void OnSortChanged(SelectItemDialog dialog)
        {
        }
    }

    /// <summary>
    /// Lets the player pick owners for an ownable object, up to its MaxOwners.
    /// </summary>
    public class SelectOwnersDialogController : SelectCharacterDialogController
    {
        private GameObjectRef mOwnableObject;
        private OwnableObjectComponent mOwnableComp;
        /// <summary>
        /// A snapshot of the owners at construction time, used to mark existing owners and to keep
        /// absent ones in the list.
        /// </summary>
        private HashSet<Guid> mOriginalOwners = new HashSet<Guid>();
        private int mNumSelectable;
        private string mLocalizedTitle;
        
        public override int NumSelectable
        {
            get { return mNumSelectable; }
        }

        public SelectOwnersDialogController(OwnableObjectComponent ownableComp, string localizedTitle)
        {
            mOwnableObject = new GameObjectRef(ownableComp.gameObject);
            mOwnableComp = ownableComp;
            mNumSelectable = mOwnableComp.MaxOwners;
            mOriginalOwners = new HashSet<Guid>(mOwnableComp.Owners);
            mLocalizedTitle = localizedTitle;
        }

        public override void SetupLabels(SelectItemDialog dialog)
        {
            base.SetupLabels(dialog);
            dialog.Title.text = mLocalizedTitle;
        }

        /// <summary>
        /// Original owners with no instance on this level come out INCLUDED_LOCKED, and those with
        /// one come out INCLUDED_SELECTED. Other characters that already own an item of the same
        /// Ownership come out NOT_INCLUDED_LOCKED, and everyone else INCLUDED_NOT_SELECTED.
        /// </summary>
        public override CitizenValidity GetCitizenValidity(CharacterDescriptionComponent charaData)
        {
            CharacterInstanceComponent instance = charaData.Instantiated;
            if (mOriginalOwners.Contains(charaData.GuidId))
            {
                if (instance == null)
                {
                    return CitizenValidity.INCLUDED_LOCKED;
                }
                else
                {
                    return CitizenValidity.INCLUDED_SELECTED;
                }
            }
            else if (instance != null && instance.GetOwnedItem(mOwnableComp.Ownership) != null)
            {
                return CitizenValidity.NOT_INCLUDED_LOCKED;
            }

            return CitizenValidity.INCLUDED_NOT_SELECTED;
        }
        
        /// <summary>
        /// Original owners with no live instance are added from the global character data so they
        /// still appear in the list.
        /// </summary>
        public override IEnumerable<CharacterDescriptionComponent> GetAllCharacters()
        {
            List<CharacterDescriptionComponent> possibleOwners = Services.CharacterManager.GetPlayerControllableCharacterDescriptions();
            foreach (Guid id in mOriginalOwners)
            {
                GameObject inst = Services.CharacterManager.GetCharacter(id);
                if (inst == null)
                {
                    possibleOwners.Add(GlobalGameData.Instance.CharactersData.GetCharacterDescription(id));
                }
            }

            return possibleOwners;
        }

        /// <summary>
        /// On ACCEPT, every owner is cleared and the chosen ids are added back: present characters
        /// through AddOwner and absent ones through ForceSetOwnerNoSideEffects. Every option
        /// returns true, so the dialog always closes.
        /// </summary>
        public override bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
        {
            if (option == SelectItemDialog.Option.ACCEPT && mOwnableComp != null)
            {
                // refresh the full list of owners now
                mOwnableComp.ClearAllOwners();
                foreach (Guid id in mChosen)
                {
                    GameObject owner = Services.CharacterManager.GetCharacter(id);
                    if (owner != null)
                    {
                        mOwnableComp.AddOwner(owner);
                    }
                    else
                    {
                        // an owner away from this level keeps the ownership without an instance to tell
                        mOwnableComp.ForceSetOwnerNoSideEffects(id);
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Picks the trait for one slot, mIndex, while keeping the other slots' traits, and reports the
    /// full slot list on ACCEPT.
    /// </summary>
    public class SelectTraitDialogController : SelectItemDialog.IController
    {
        private TraitComponent mTraitComp;
        private int mIndex;
        private OnAcceptCallback mCallback;
        private List<TraitType> mExistingTraits;
        private IEnumerable<TraitDefinition> mAvailableChoices;

        public SelectTraitDialogController(TraitComponent traitComponent, int index, OnAcceptCallback callback, IEnumerable<TraitDefinition> choices)
        {
            mTraitComp = traitComponent;
            // Edits go to this copy, padded with Unknown up to three slots so that index 0 to 2
            // can be written; a character with one trait becomes [trait, Unknown, Unknown]. The
            // component itself is not changed here.
            mExistingTraits = new List<TraitType>(traitComponent.GetAllTraits());

            while (mExistingTraits.Count < 3)
            {
                mExistingTraits.Add(TraitType.Unknown);
            }

            mCallback = callback;
            mAvailableChoices = choices;
            mIndex = index;
        }

        public void SetupLabels(SelectItemDialog dialog)
        {
        }

        public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
        {
            // If more than one row is selected, the last one marked wins the slot.
            mExistingTraits[mIndex] = (TraitType)tag;
        }

        public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
        {
            if (option == SelectItemDialog.Option.ACCEPT)
            {
                mCallback?.Invoke(mTraitComp, mExistingTraits);
            }

            return true;
        }

        public void PopulateDialog(SelectItemDialog dialog)
        {
            // Auto-accept stays off while the current trait is preselected, so that preselection
            // does not accept and close the dialog; it is turned on afterwards so a user's pick
            // accepts at once.
            dialog.AutoAcceptOnSelect = false;
            foreach (TraitDefinition typeDef in mAvailableChoices)
            {
                // Conflicting choices are left out entirely instead of being shown as disabled.
                bool bAvailableChoice = CanAddTrait(typeDef.Trait);
                string desc = typeDef.GetDetailedDescription(mTraitComp.gameObject);
                if (bAvailableChoice)
                {
                    dialog.AddItem(typeDef.Icon, Localization.LocalizeString(typeDef.Name), desc, null, typeDef.Trait);
                }
            }

            // An Unknown slot usually matches no row, and then nothing starts selected.
            dialog.TrySelectItemWithTag(mExistingTraits[mIndex]);
            dialog.AutoAcceptOnSelect = true;
        }

        /// <summary>
        /// The slot being edited is skipped so its current trait stays available. A trait is
        /// rejected if another slot holds it or if another slot's trait lists it in Exclusives.
        /// Example: slots [A, B, Unknown] with mIndex 2 reject A, B and anything in A's or B's
        /// Exclusives. Only the exclusives of the traits already held are checked.
        /// </summary>
        private bool CanAddTrait(TraitType selectedTrait)
        {
            for (int i = 0; i < mExistingTraits.Count; ++i)
            {
                if (i == mIndex)
                {
                    continue;
                }

                TraitType trait = mExistingTraits[i];

                if (trait == selectedTrait)
                {
                    return false;
                }

                if (trait != TraitType.Unknown)
                {
                    TraitDefinition traitDefExisting = TraitDefinition.GetTraitDefinition(trait);

                    if (traitDefExisting != null && traitDefExisting.Exclusives != null)
                    {
                        foreach (TraitType excludedTrait in traitDefExisting.Exclusives)
                        {
                            if (excludedTrait == selectedTrait)
                            {
                                return false;
                            }
                        }
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Accept is allowed only for traits that CanAddTrait accepts, the same test PopulateDialog
        /// uses to decide which rows to list.
        /// </summary>
        public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
        {
            TraitType trait = (TraitType)tag;
            return CanAddTrait(trait);
        }

        public void OnSortChanged(SelectItemDialog dialog)
        {
        }

        /// <summary>
        /// Receives the component and the whole padded slot list, including any Unknown entries.
        /// </summary>
        public delegate void OnAcceptCallback(TraitComponent traits, List<TraitType> chosenTraits);
    }
}
