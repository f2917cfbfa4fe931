/*
 * Abstract base for controllers that list characters in a SelectItemDialog. Subclasses supply the
 * candidate characters, a validity for each one and the selection limit. PopulateDialog sorts the
 * candidates by the dialog's current column and direction, then adds each character that is not
 * NOT_VALID, tagged by guid and showing its validity name. The dialog reports picks through
 * MarkItemAsChosen, which fills mChosen for subclasses to read when an option button is clicked.
 * OnSortChanged clears the dialog and repeats the label setup and population.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    public abstract class SelectCharacterDialogController : SelectItemDialog.IController
    {
        /// <summary>
        /// Declaration order matters, because CompareValidity subtracts the underlying values
        /// (NOT_VALID 0 through NOT_INCLUDED_LOCKED 4).
        /// </summary>
        public enum CitizenValidity
        {
            NOT_VALID,
            INCLUDED_NOT_SELECTED,
            INCLUDED_SELECTED,
            INCLUDED_LOCKED,
            NOT_INCLUDED_LOCKED
        }

        public abstract CitizenValidity GetCitizenValidity(CharacterDescriptionComponent charaData);
        public abstract int NumSelectable { get; }
        public abstract IEnumerable<CharacterDescriptionComponent> GetAllCharacters();

        public virtual bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
        {
            return true;
        }

        public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
        {
            // The tag is the guid that PopulateDialog attached to each row, so the cast to Guid
            // holds for rows added here.
            Guid charGuid = (Guid)tag;
            mChosen.Add(charGuid);
        }

        public virtual bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
        {
            return true;
        }

        /// <summary>
        /// Sorts by SortOrdinal plus Level, highest first: x at 2+3=5 and y at 4 gives 4-5=-1, so x
        /// comes first. A character missing a profession compares equal.
        /// </summary>
        static public int CompareProfessions(CharacterDescriptionComponent x, CharacterDescriptionComponent y)
        {
            ProfessionComponent xProfession = x.GetComponent<ProfessionComponent>();
            ProfessionComponent yProfession = y.GetComponent<ProfessionComponent>();
            if (xProfession == null || yProfession == null)
            {
                return 0;
            }
            int xTypeAndLvl = xProfession.CurrentProfessionTuning.SortOrdinal + xProfession.Level;
            int yTypeAndLvl = yProfession.CurrentProfessionTuning.SortOrdinal + yProfession.Level;
            return yTypeAndLvl - xTypeAndLvl;
        }

        //Alphabetical order
        static public int CompareName(CharacterDescriptionComponent x, CharacterDescriptionComponent y)
        {
            return x.FullName.CompareTo(y.FullName);
        }
        /// <summary>
        /// Ascending by the named stat's value; a character missing a statistic component compares
        /// equal to everything.
        /// </summary>
        static public int CompareStat(CharacterDescriptionComponent x, CharacterDescriptionComponent y, StatType stat)
        {
            StatisticComponent xStats = x.GetComponent<StatisticComponent>();
            StatisticComponent yStats = y.GetComponent<StatisticComponent>();
            if (xStats == null || yStats == null)
            {
                return 0;
            }
            return xStats.GetStatValue(stat).CompareTo(yStats.GetStatValue(stat));
        }

        static public int CompareStrength(CharacterDescriptionComponent x, CharacterDescriptionComponent y)
        {
            return CompareStat(x, y, StatType.STRENGTH);
        }
        static public int CompareStamina(CharacterDescriptionComponent x, CharacterDescriptionComponent y)
        {
            return CompareStat(x, y, StatType.STAMINA);
        }
        static public int CompareIntellect(CharacterDescriptionComponent x, CharacterDescriptionComponent y)
        {
            return CompareStat(x, y, StatType.INTELLECT);
        }
        static public int CompareLuck(CharacterDescriptionComponent x, CharacterDescriptionComponent y)
        {
            return CompareStat(x, y, StatType.LUCK);
        }

        /// <summary>
        /// Ascending in enum order; for example, INCLUDED_SELECTED (2) against NOT_VALID (0) gives
        /// 2, so the selected character sorts later. Validity is recomputed on every comparison.
        /// </summary>
        public int CompareValidity(CharacterDescriptionComponent x, CharacterDescriptionComponent y)
        {
            CitizenValidity xValidity = GetCitizenValidity(x);
            CitizenValidity yValidity = GetCitizenValidity(y);
            return xValidity - yValidity;
        }
        public virtual void PopulateDialog(SelectItemDialog dialog)
        {
            List<CharacterDescriptionComponent> characters = new List<CharacterDescriptionComponent>(GetAllCharacters());

            SortCharacterList(characters, dialog.CurrentlySelectedColumnId, dialog.ShouldSortAscending);

            foreach (CharacterDescriptionComponent charaData in characters)
            {
                CitizenValidity validity = GetCitizenValidity(charaData);

                if (validity != CitizenValidity.NOT_VALID)
                {
                    // The validity name fills the dialog's count slot, and the guid is the tag
                    // that MarkItemAsChosen later casts back.
                    dialog.AddItem(charaData.GetThumbnail(ThumbnailService.ThumbnailType.Portrait),
                                                      charaData.FullName,
                                                      string.Empty,
                                                      validity.ToString(),
                                                      charaData.GuidId);
                }

            }
            // The chosen set is emptied after every population, so picks are gathered again
            // through MarkItemAsChosen.
            mChosen.Clear();
        }

        public virtual 
        void SetupLabels(SelectItemDialog dialog)
        {
            dialog.SetMaxSelectableAtOnce(NumSelectable);
            dialog.ForceOneSelectedAlways = false;
        }


        /// <summary>
        /// An unknown column leaves the order from GetAllCharacters, which is still reversed when
        /// descending. List.Sort is unstable, so equal entries may change places.
        /// </summary>
        private void SortCharacterList(List<CharacterDescriptionComponent> characters, string sortType, bool isAscending)
        {
            switch (sortType)
            {
                case "Name":
                    characters.Sort(CompareName);
                    break;
                case "Profession":
                    characters.Sort(CompareProfessions);
                    break;
                case "Stat_Stamina":
                    characters.Sort(CompareStamina);
                    break;
                case "Stat_Strength":
                    characters.Sort(CompareStrength);
                    break;
                case "Stat_Intellect":
                    characters.Sort(CompareIntellect);
                    break;
                case "Stat_Luck":
                    characters.Sort(CompareLuck);
                    break;
                case "Status":
                    characters.Sort(CompareValidity);
                    break;
            }
            if (!isAscending)
            {
                // Descending order is produced by reversing the ascending result, not by inverting
                // the comparers.
                characters.Reverse();
            }
        }



        public void OnSortChanged(SelectItemDialog dialog)
        {
            // The dialog's selected tags are cast to Guid, which matches the guid tags that
            // PopulateDialog adds.
            List<object> selectedGuids = dialog.GetSelectedItems();
            mChosen = new HashSet<Guid>();
            foreach (object selectedGuid in selectedGuids)
            {
                Guid selectedCharGuid = (Guid)selectedGuid;
                mChosen.Add(selectedCharGuid);
            }
            dialog.ClearItems();
            SetupLabels(dialog);
            PopulateDialog(dialog);
        }

        protected HashSet<Guid> mChosen = new HashSet<Guid>();
    }
}
