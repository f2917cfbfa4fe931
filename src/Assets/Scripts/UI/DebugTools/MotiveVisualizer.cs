/*
 * Shows motive and stat values for the character picked in a shared dropdown, as a pooled list of
 * row objects. Update decides each frame whether to redraw: a change of character forces a redraw
 * at once, and otherwise rows refresh after kUpdateLatency seconds of unscaled time have built up.
 * A redraw fills rows from index 0, motives first, then every StatType the character's stats
 * report having.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Stats;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.DebugTools
{
    //This class is responsible for showing debug information about all the motives for characters
    public class MotiveVisualizer : MonoBehaviour
    {
        [SerializeField] private DebugCharacterDropDown m_CharacterDropDown;
        [SerializeField] private GameObject m_Content;
        [SerializeField] private DebugMotiveRow m_DebugMotiveRowPrefab;

        private GameObject mCurrentlyDisplayedCharacter;
        private float mUpdateTime;
        private List<DebugMotiveRow> mMotiveRows = new List<DebugMotiveRow>();

        private const float kUpdateLatency = 2f;

        private void OnEnable()
        {
            // Paired with OnDisable so each enable of this panel is matched by one disable call on
            // the shared dropdown.
            m_CharacterDropDown.IncrementVisibility();
        }

        private void OnDisable()
        {
            m_CharacterDropDown.DecrementVisibility();
        }

        private DebugMotiveRow GetRow(int index)
        {
            // Adds at most one row per call, which is enough because callers ask for indices in
            // order starting at 0.
            if( mMotiveRows.Count <= index)
            {
                mMotiveRows.Add(Instantiate(m_DebugMotiveRowPrefab, m_Content.transform));
            }
            mMotiveRows[index].gameObject.SetActive(true);
            return mMotiveRows[index];
        }

        private void HideAllRows()
        {
            foreach(DebugMotiveRow row in mMotiveRows)
            {
                row.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            bool forceUpdate = false;
            var selectedChar = m_CharacterDropDown.Selected;
            if (mCurrentlyDisplayedCharacter != selectedChar)
            {
                mCurrentlyDisplayedCharacter = selectedChar;
                forceUpdate = true;
                // Hiding the rows on a change keeps the previous character's entries from showing
                // under the new one.
                HideAllRows();
            }

            if(selectedChar == null)
            {
                HideAllRows();
                // Row 0 is reused as a message line; this branch and the next rewrite it every
                // frame and return before the timer, so the timer runs only while a character with
                // motives is shown.
                GetRow(0).TextController.text = "Select a Character";
                return;
            }

            var motives = selectedChar.GetComponent<MotiveComponent>();
            if (motives == null)
            {
                HideAllRows();
                GetRow(0).TextController.text = "No motive Component on character";
                return;
            }

            // Unscaled time keeps refreshes going while the game is paused or sped up; at 60 fps,
            // 2 seconds is about 120 frames between redraws.
            mUpdateTime += Time.unscaledDeltaTime;
            if (!forceUpdate && mUpdateTime < kUpdateLatency)
            {
                //Time between updates
                return;
            }

            //clear time
            mUpdateTime = 0;
            var motiveTypes = motives.GetMotiveTypes();
            int index = 0;
            foreach (Motive motive in motiveTypes)
            {
                GetRow(index).UpdateFromMotive(motives.GetMotiveData(motive));
                index++;
            }

            StatisticComponent stats = selectedChar.GetComponent<StatisticComponent>();
            if (stats == null)
            {
                // Falls back to the Stats of CharacterInstanceComponent when no StatisticComponent
                // is attached.
                stats = selectedChar.GetComponent<CharacterInstanceComponent>().Stats;
            }

            if (stats != null)
            {
                // Goes through every StatType value and shows only those the stats report having,
                // carrying the row index on from the motives.
                foreach (StatType type in (StatType[])Enum.GetValues(typeof(StatType)))
                {
                    if (stats.HasStat(type))
                    {
                        StatData data = stats.GetStatData(type);
                        GetRow(index).UpdateFromStat(type, data);
                        index++;
                    }
                }
            }
        }
    }
}
