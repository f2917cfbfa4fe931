/*
 * Shows the chosen level's title, description and start label, and lets the player pick which
 * citizens to bring along. ShowDetailsForLevel clears the selection, fills the character panel
 * with one guid per slot (or Guid.Empty), and opens the selection dialog with the nested
 * controller. Each time the dialog accepts, DialogClosedCallBack stores the set, rebuilds the
 * panel slots and reopens the dialog. A completed level loads straight away. An incomplete one
 * first saves and waits for SaveCallbacks before loading, and a failed save shows a dialog whose
 * callback starts the save again.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets.Dialog;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.UI.Widgets.LevelSelect
{
    public class LevelDetailsPanel : MonoBehaviour
    {
        /// <summary>
        /// Caps the slots shown and the citizens selectable when revisiting a completed level; it
        /// sets both the count of empty panel slots and the controller's NumSelectable.
        /// </summary>
        public const int kMaxCharactersToBringForVisit = 8;

        public TextMeshProUGUI LevelTitleText;
        public TextMeshProUGUI LevelDescriptionText;
        public TextMeshProUGUI StartButtonText;

        public GameObject CitizensLoadOutParent;
        public SelectedCharactersPanel CharacterPanel;

        public AsyncSceneLoader SceneLoader;
        public Button StartButton;

        public SelectItemDialog SelectCitizensDialog;
        public Transform DialogParent;

        [Header("Localization")]
        public LocalizedString ClickToStart;
        public LocalizedString VisitCompletedObjective;

        /// <summary>
        /// The level whose details are shown; while it is null, starting does nothing and no dialog
        /// controller is set.
        /// </summary>
        private LevelButton mDisplayedButton;
        private LevelSelectScreen mOwner;
        /// <summary>
        /// Holds the citizens accepted in the dialog. The list is replaced, not edited, both on
        /// each ShowDetailsForLevel and on each accept.
        /// </summary>
        private List<Guid> mChosenCharacters = new List<Guid>();

        private void Awake()
        {
            StartButton.onClick.AddListener(OnLevelStartClicked);
        }

        private void Start()
        {
        }

        public void SetOwner(LevelSelectScreen owner)
        {
            mOwner = owner;
        }

        public void ShowDetailsForLevel(LevelButton button)
        { 
            // An open dialog still holding the previous level's controller is closed before the
            // new level's controller is set.
            if (SelectCitizensDialog.gameObject.activeInHierarchy)
            {
                SelectCitizensDialog.Close();
            }
            mDisplayedButton = button;
            List<Guid> startingGuids = new List<Guid>();

            mChosenCharacters = new List<Guid>();

            if (mDisplayedButton != null)
            {
                LevelDefinition def = button.LevelDef;
                LevelTitleText.text = Localization.LocalizeString(def.Name);
                LevelDescriptionText.text = Localization.LocalizeString(def.Description);

                // A completed level gets kMaxCharactersToBringForVisit empty slots, and any valid
                // citizen may fill them.
                if (mDisplayedButton.IsComplete)
                {
                    for (int i = 0; i < kMaxCharactersToBringForVisit; ++i)
                    {
                        startingGuids.Add(Guid.Empty);
                    }
                    StartButtonText.text = Localization.LocalizeString(VisitCompletedObjective);
                }
                else
                {
                    // Otherwise there is one slot per CharacterSlots entry, showing the linked
                    // saved character's guid if one exists. Example: slots [A, B, C] with only B
                    // linked give [Empty, guidB, Empty].
                    if (def.CharacterSlots != null && def.CharacterSlots.Length > 0)
                    {
                        for (int i = 0; i < def.CharacterSlots.Length; ++i)
                        {
                            CharacterSpawnPoint.KnownCharacterPremadeId premade = def.CharacterSlots[i];

                            CharacterDescriptionComponent existingCharacter = GlobalGameData.Instance.CharactersData.GetCharacterDescriptionLinkedToPremadeId((int)premade);
                            startingGuids.Add(existingCharacter != null ? existingCharacter.GuidId : Guid.Empty);
                        }
                    }
                    StartButtonText.text = Localization.LocalizeString(ClickToStart);
                }
            }
            // Runs even with a null button, so the panel then receives an empty list.
            CharacterPanel.UpdateButtons(startingGuids);
            if (mDisplayedButton == null) return;
            // Passing null locked ids for a completed level makes the controller allow up to
            // kMaxCharactersToBringForVisit picks with nothing locked.
            SelectCitizensDialog.SetController(new SelectCitizensForLevelController(
                (mDisplayedButton.IsComplete ? null : mDisplayedButton.LevelDef.CharacterSlots),
                mChosenCharacters,
                DialogClosedCallBack
                ));
            SelectCitizensDialog.Show();
        }

        public void OnLevelStartClicked()
        {
            if (mDisplayedButton == null)
            {
                return;
            }

            if (mDisplayedButton.IsComplete)
            {
                // A completed level needs no save first: the character moves are requested and the
                // scene loads at once.
                GlobalGameData.Instance.CharactersData.RequestLevelChanges(mChosenCharacters, mDisplayedButton.LevelDef.SceneNameToLoad);
                StartOrResumeLevel();
            }
            else
            {
                string activeLevel = mDisplayedButton.LevelDef.SceneNameToLoad;
                // The restart level name is set before UpdateScratch so the save written next
                // carries it.
                GlobalGameData.Instance.CurrentSaveMetaData.RestartLevelName = activeLevel;

                SceneLoader.IncLoadingScreenRequests();

                // The handler is subscribed before the save is started so it is in place when the
                // result arrives; it unsubscribes itself when called.
                GlobalGameData.Instance.SaveCallbacks += OnLevelStartSaveComplete;
                GlobalGameData.Instance.UpdateScratch();
            }
        }

        public void StartOrResumeLevel()
        {
            if (mDisplayedButton != null)
            { 
                SceneLoader.LoadSceneAsync(mDisplayedButton.LevelDef.SceneNameToLoad);
            }
        }

        private void OnLevelStartSaveComplete(bool isSuccess)
        {
            // Unsubscribing first keeps later saves from starting the level again; a retry
            // subscribes anew.
            GlobalGameData.Instance.SaveCallbacks -= OnLevelStartSaveComplete;
            if (isSuccess)
            {
                GlobalGameData.Instance.OnFirstStartLevel(mChosenCharacters, mDisplayedButton.LevelDef.SceneNameToLoad);
                StartOrResumeLevel();
            }
            else
            {
                // On failure the level is not loaded; the failure dialog's callback starts the
                // retry.
                mOwner.ShowConfirmDialog(GlobalGameData.Tuning.CreateFailedToSaveDialogController(OnLevelStartSaveFail));
            }
        }

        private void OnLevelStartSaveFail(GameObject user, bool isAccepted)
        {
            // Starts the save again whatever isAccepted holds, using the same subscribe-then-save
            // order as OnLevelStartClicked.
            GlobalGameData.Instance.SaveCallbacks += OnLevelStartSaveComplete;
            GlobalGameData.Instance.UpdateScratch();
        }

        /// <summary>
        /// Toggles the dialog: closes it when shown, otherwise reopens it for the current level
        /// with the current selection.
        /// </summary>
        private void OnSelectCitizensClicked()
        {
            if (SelectCitizensDialog.isActiveAndEnabled)
            {
                SelectCitizensDialog.Close();
            }
            else if (mDisplayedButton != null)
            {
                SelectCitizensDialog.SetController(new SelectCitizensForLevelController(
                    mDisplayedButton.IsComplete ? null : mDisplayedButton.LevelDef.CharacterSlots,
                    mChosenCharacters,
                    DialogClosedCallBack
                    ));
                SelectCitizensDialog.Show();
            }
        }

        public delegate void OnClosed(HashSet<Guid> chosen);

        /// <summary>
        /// Dialog controller that marks the level's linked premade characters as locked and keeps
        /// the player's picks in mChosen.
        /// </summary>
        private class SelectCitizensForLevelController : SelectCharacterDialogController
        {
            /// <summary>
            /// Equals the level's slot count, locked slots included, or
            /// kMaxCharactersToBringForVisit when no locked ids were given.
            /// </summary>
            private int mNumSelectable;

            private HashSet<Guid> mLockedIds = new HashSet<Guid>();
            private OnClosed mOnClosedCallback;

            public override int NumSelectable
            {
                get
                {
                    return mNumSelectable;
                }
            }

            public SelectCitizensForLevelController(CharacterSpawnPoint.KnownCharacterPremadeId[] lockedIds,
                List<Guid> previouslyChosenIds,
                OnClosed callback)
            {
                // Copying into a new set means dialog edits touch only mChosen until an accept
                // passes it back.
                mChosen = new HashSet<Guid>(previouslyChosenIds);
                if (lockedIds != null)
                {
                    // Example: three slots where one premade has a saved character gives
                    // NumSelectable 3 and one locked guid; premades with no saved character add
                    // nothing to mLockedIds.
                    mNumSelectable = lockedIds.Length;
                    foreach (CharacterSpawnPoint.KnownCharacterPremadeId premadeId in lockedIds)
                    {
                        CharacterDescriptionComponent savedChar = GlobalGameData.Instance.CharactersData.GetCharacterDescriptionLinkedToPremadeId((int)premadeId);
                        if (savedChar != null)
                        {
                            mLockedIds.Add(savedChar.GuidId);
                        }
                    }
                }
                else
                {
                    mNumSelectable = kMaxCharactersToBringForVisit;
                }
                mOnClosedCallback = callback;
            }

            public override void PopulateDialog(SelectItemDialog dialog)
            {
                // Auto-accept is off while the base class fills the dialog, so building the list
                // does not fire an accept. Afterwards each select or deselect is accepted at once.
                dialog.AutoAcceptOnSelect = false;
                base.PopulateDialog(dialog);
                dialog.AutoAcceptOnSelect = true;
                dialog.AutoAcceptOnDeselect = true;
            }

            public override CitizenValidity GetCitizenValidity(CharacterDescriptionComponent charaData)
            {
                // The invalid checks come first, so a dead, deserted or non-player character is
                // NOT_VALID even when it is locked.
                if (charaData.SimpleDescription.HasFlag(CharacterDescription.SimpleCharacterDescription.CharacterFlags.DEAD))
                {
                    return CitizenValidity.NOT_VALID;
                }
                else if (charaData.SimpleDescription.HasFlag(CharacterDescription.SimpleCharacterDescription.CharacterFlags.DESERTED))
                {
                    return CitizenValidity.NOT_VALID;
                }
                else if (charaData.Faction != FactionManager.FactionType.PLAYER)
                {
                    return CitizenValidity.NOT_VALID;
                }

                // Locked wins over chosen, so a locked guid that is also in mChosen still shows as
                // INCLUDED_LOCKED.
                if (mLockedIds.Contains(charaData.GuidId))
                {
                    return CitizenValidity.INCLUDED_LOCKED;
                }
                else if (mChosen.Contains(charaData.GuidId))
                {
                    return CitizenValidity.INCLUDED_SELECTED;
                }
                else
                {
                    return CitizenValidity.INCLUDED_NOT_SELECTED;
                }
            }

            public override bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
            {
                if (option == SelectItemDialog.Option.ACCEPT)
                {
                    // Hands over the live mChosen set; DialogClosedCallBack copies it into a list
                    // before using it.
                    mOnClosedCallback(mChosen);
                }
                return false;
            }

            public override IEnumerable<CharacterDescriptionComponent> GetAllCharacters()
            {
                return GlobalGameData.Instance.CharactersData.GetAllCharacters();
            }
        }

        private void DialogClosedCallBack(HashSet<Guid> chosen)
        {
            // List order follows the HashSet's enumeration, not the order the picks were made in.
            mChosenCharacters = new List<Guid>(chosen);

            List<Guid> newGuids = new List<Guid>();
            // Completed level: the first up to eight chosen guids fill the slots and the rest are
            // Empty. Example: three chosen give three guids and five Empty. Picks past eight stay
            // in mChosenCharacters but are not shown.
            if (mDisplayedButton.IsComplete)
            {
                for (int i = 0; i < kMaxCharactersToBringForVisit; ++i)
                {
                    if (i < chosen.Count)
                    {
                        newGuids.Add(mChosenCharacters[i]);
                    }
                    else
                    {
                        newGuids.Add(Guid.Empty);
                    }
                }
            }
            else
            {
                // Incomplete level: linked premades are added first, in slot order, and each is
                // removed from the selection so it is not listed twice. Every unlinked slot raises
                // charToAdd.
                int charToAdd = 0;
                List<Guid> selectedGuids = new List<Guid>(chosen);
                for (int i = 0; mDisplayedButton.LevelDef.CharacterSlots != null && i < mDisplayedButton.LevelDef.CharacterSlots.Length; ++i)
                {
                    int premadeId = (int)mDisplayedButton.LevelDef.CharacterSlots[i];

                    CharacterDescriptionComponent existingCharacter = GlobalGameData.Instance.CharactersData.GetCharacterDescriptionLinkedToPremadeId(premadeId);
                    if (existingCharacter != null)
                    {
                        selectedGuids.Remove(existingCharacter.GuidId);
                        newGuids.Add(existingCharacter.GuidId);
                    }
                    else
                    {
                        charToAdd++;
                    }
                }

                // Free slots take the remaining picks in order. Example: slots [A, B, C] with B
                // linked and chosen {g1, guidB} give [guidB, g1, Empty].
                for (int i = 0; i < charToAdd; ++i)
                {
                    if (i < selectedGuids.Count)
                    {
                        newGuids.Add(selectedGuids[i]);
                    }
                    else
                    {
                        newGuids.Add(Guid.Empty);
                    }
                }
            }

            // The panel is updated before the dialog is reset, so it reflects the accepted set.
            CharacterPanel.UpdateButtons(newGuids);
            SelectCitizensDialog.Close();

            // in some cases this dialog stays on after a save file load.  
            // Setting the controller will kick off its initialization code, which cleans up the UI immediately after a closed()
            SelectCitizensDialog.SetController(new SelectCitizensForLevelController(
                (mDisplayedButton.IsComplete ? null : mDisplayedButton.LevelDef.CharacterSlots),
                mChosenCharacters,
                DialogClosedCallBack
                ));
            SelectCitizensDialog.Show();
        }
    }
}
