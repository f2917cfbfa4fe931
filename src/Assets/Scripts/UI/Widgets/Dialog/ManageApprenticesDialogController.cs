/*
 * Drives a character-selection dialog in which a master character picks apprentices, up to the
 * limit set by the master's profession. The constructor records the master's current apprentice
 * guids. On accept, OnOptionButtonClicked compares that record with the base class's chosen set
 * and sends each changed guid to ApplyChangesToSelected. That method checks the character again
 * and queues a user-directed profession-change interaction on the apprentice: a removal clears the
 * profession and master, and an addition sets the master's linked profession and master guid.
 * GetCitizenValidity decides which characters are listed and whether they start selected or
 * locked.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    public class ManageApprenticesDialogController : SelectCharacterDialogController
    {
        /// <summary>
        /// Resolved through Get only when applying changes, and only after checking that RefId is
        /// not null, so a master that is gone by then leaves every change unapplied.
        /// </summary>
        private GameObjectRef mMasterRef;
        private Guid mMasterGuid;
        private int mNumSelectable;
        public override int NumSelectable => mNumSelectable;
        /// <summary>
        /// Holds the apprentice guids at the moment the dialog opened; it is the baseline that the
        /// accepted selection is compared against.
        /// </summary>
        HashSet<Guid> mOriginalApprentices = new HashSet<Guid>();

        public ManageApprenticesDialogController(GameObject master)
        {
            mMasterRef = new GameObjectRef(master);
            CharacterInstanceComponent characterInstance = master.GetComponent<CharacterInstanceComponent>();
            mMasterGuid = characterInstance.Description.GuidId;
            ProfessionComponent mProfession = characterInstance.Profession;
            // This becomes NumSelectable, which the base SetupLabels passes to the dialog as the
            // maximum number of rows selectable at once.
            mNumSelectable = mProfession.MaxNumApprentices;

            mOriginalApprentices = new HashSet<Guid>(mProfession.GetApprenticeGuids());
        }

        public override void SetupLabels(SelectItemDialog dialog)
        {
            base.SetupLabels(dialog);
            dialog.Title.text = "Manage Apprentices - Max: " + mNumSelectable;
        }

        /// <summary>
        /// Toggles one character's apprenticeship: a current apprentice of this master is released,
        /// and any other valid character is taken on.
        /// </summary>
        private void ApplyChangesToSelected(Guid selectedGuid)
        {
            bool isAlreadyApprentice;
            CharacterDescriptionComponent selectedCharacter = Services.CharacterManager.GetCharacterDescription(selectedGuid);
            // Checks validity again at apply time, so a character that is neither this master's
            // apprentice nor a Villager is skipped without any change.
            if (!IsValidCharacter(selectedCharacter, out isAlreadyApprentice))
            {
                return;
            }
            if (mMasterRef.RefId != null)
            {
                GameObject self = mMasterRef.Get();
                GameObject selfCharacter = selectedCharacter.Instantiated.gameObject;
                if (self != null && selfCharacter != null)
                {
                    ProfessionComponent mProfession = self.GetComponent<CharacterInstanceComponent>().Profession;
                    InteractionQueueComponent selfApprenticeCharacterInteractionQueue = selfCharacter.GetComponent<InteractionQueueComponent>();
                    if (isAlreadyApprentice)

                    {// remove
                        Interactions.InteractionData selfApprenticeInteractionData = new Interactions.InteractionData(selfCharacter, selfCharacter, Interactions.Interaction.InteractionPriority.USER_DIRECTED);
                        Interactions.AssetDefinitions.ChangeProfession.ChangeProfessionInteraction selfApprenticeNewInteraction = GlobalGameData.Tuning.ChangeProfession2.CreateAndSetupInstance(selfApprenticeInteractionData) as Interactions.AssetDefinitions.ChangeProfession.ChangeProfessionInteraction;
                        // A null target definition with an empty master guid detaches the
                        // apprentice from this master.
                        selfApprenticeNewInteraction.DesiredDefinition = null;
                        selfApprenticeNewInteraction.MasterId = Guid.Empty;
                        selfApprenticeCharacterInteractionQueue.Add(selfApprenticeNewInteraction, true);
                    }
                    else // add
                    {
                        Interactions.InteractionData selfApprenticeInteractionData = new Interactions.InteractionData(selfCharacter, selfCharacter, Interactions.Interaction.InteractionPriority.USER_DIRECTED);
                        Interactions.AssetDefinitions.ChangeProfession.ChangeProfessionInteraction selfApprenticeNewInteraction = GlobalGameData.Tuning.ChangeProfession2.CreateAndSetupInstance(selfApprenticeInteractionData) as Interactions.AssetDefinitions.ChangeProfession.ChangeProfessionInteraction;
                        // The apprentice is moved into the profession linked from the master's
                        // current profession tuning, and is bound to this master by guid.
                        selfApprenticeNewInteraction.DesiredDefinition = mProfession.CurrentProfessionTuning.LinkedProfession;
                        selfApprenticeNewInteraction.MasterId = mMasterGuid;
                        selfApprenticeCharacterInteractionQueue.Add(selfApprenticeNewInteraction, true);
                    }
                }
            }
        }

        /// <summary>
        /// A character is valid if it is already this master's apprentice (reported through the out
        /// flag) or is currently a Villager; null gives false with the flag false.
        /// </summary>
        private bool IsValidCharacter(CharacterDescriptionComponent character, out bool isAlreadyApprentice)
        {
            isAlreadyApprentice = false;
            if (character != null)
            {
                ProfessionComponent mProfession = character.GetComponent<ProfessionComponent>();
                isAlreadyApprentice = mProfession.MasterId == mMasterGuid;
                if (isAlreadyApprentice)
                {
                    return true;
                }
                return mProfession.CurrentProfessionType == Components.Professions.ProfessionType.Villager;
            }
            return false;
        }

        public override bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
        {
            if (option == SelectItemDialog.Option.ACCEPT)
            {
                // Removals are applied first and additions second, and guids present in both sets
                // are left alone; for example, original {A, B} and chosen {B, C} release A and
                // take on C.
                foreach (Guid mOriginalApprentice in mOriginalApprentices)
                {
                    if (!mChosen.Contains(mOriginalApprentice))
                    {
                        ApplyChangesToSelected(mOriginalApprentice);
                    }
                }
                foreach (Guid curChoice in mChosen)
                {
                    if (!mOriginalApprentices.Contains(curChoice))
                    {
                        ApplyChangesToSelected(curChoice);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Current apprentices that are instantiated start selected, uninstantiated ones are shown
        /// locked, Villagers are listed unselected, and everyone else is hidden.
        /// </summary>
        public override CitizenValidity GetCitizenValidity(CharacterDescriptionComponent charaData)
        {
            bool isAlreadyApprentice;
            if (IsValidCharacter(charaData, out isAlreadyApprentice))
            {
                if (isAlreadyApprentice)
                {
                    if (charaData.Instantiated != null)
                    {
                        return CitizenValidity.INCLUDED_SELECTED;
                    }
                    else
                    {
                        return CitizenValidity.INCLUDED_LOCKED;
                    }
                }
                else
                {
                    return CitizenValidity.INCLUDED_NOT_SELECTED;
                }
            }
            else
            {
                return CitizenValidity.NOT_VALID;
            }
        }

        public override IEnumerable<CharacterDescriptionComponent> GetAllCharacters()
        {
            var res = Services.CharacterManager.GetPlayerControllableCharacterDescriptions();
            // Original apprentices that CharacterManager.GetCharacter does not return are added
            // from the stored character data, so they still appear in the list, where
            // GetCitizenValidity shows them locked if they are not instantiated.
            foreach (var guid in mOriginalApprentices)
            {
                if (Services.CharacterManager.GetCharacter(guid) == null)
                {
                    res.Add(GlobalGameData.Instance.CharactersData.GetCharacterDescription(guid));
                }
            }
            return res;
        }
    }
}
