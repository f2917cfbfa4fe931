/*
 * Lets a tester force an objective onto the character chosen in a shared character dropdown. Start
 * loads every ObjectiveAssetDefinition tuning asset, keys each one by the last segment of its
 * asset path, and fills the objective dropdown with those names in load order, so a dropdown index
 * is also an index into the name list. OnSelectAddToCharacter turns the chosen name back into its
 * asset, stops the character's current objective, and installs the new one through the debug
 * setter.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Objectives.Definitions;
using Assets.Scripts.Service.Objectives;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Assets.Scripts.UI.DebugTools
{
    public class DebugCharObjectivesPanel : MonoBehaviour
    {
        public DebugCharacterDropDown CharacterDropDown;
        public Dropdown DropDown;

        private void OnEnable()
        {
            // Paired with the decrement in OnDisable, so each enable of this panel is matched by
            // one disable call on the shared dropdown.
            CharacterDropDown.IncrementVisibility();
        }

        private void OnDisable()
        {
            CharacterDropDown.DecrementVisibility();
        }

        private void Start()
        {
            List<ObjectiveAssetDefinition> allObjectives = ResourceDB.GetAllTuning<ObjectiveAssetDefinition>();
            mAllObjectiveNames = new List<string>();
            foreach (ObjectiveAssetDefinition objectiveAsset in allObjectives)
            {
                string assetPath = objectiveAsset.AssetPath;
                int lastSlashPos = assetPath.LastIndexOf('/');
                // Keeps the text after the last '/', e.g. "Objectives/Town/FindFood" gives
                // "FindFood"; a path with no slash gives -1 + 1 = 0, so the whole path is kept.
                string simpleName = assetPath.Substring(lastSlashPos + 1);

                // Dictionary.Add throws if two assets share the same last path segment, and that
                // ends Start before the dropdown options are set.
                mNameToObjectiveMapping.Add(simpleName, objectiveAsset);
                mAllObjectiveNames.Add(simpleName);
            }

            DropDown.ClearOptions();
            DropDown.AddOptions(mAllObjectiveNames);
        }


        public void OnSelectAddToCharacter()
        {
            GameObject selectedCharacter = CharacterDropDown.Selected;
            if (selectedCharacter == null)
            {
                Debug.Log("No character selected for adding objective");
                return;
            }

            CharacterObjectivesComponent charObjectives = selectedCharacter.GetComponent<CharacterObjectivesComponent>();
            if (charObjectives == null)
            {
                Debug.Log("Character has no CharacterObjectivesComponent");
                return;
            }

            ObjectiveAssetDefinition currentObjective = charObjectives.CurrentlyAvailableObjective;
            if (currentObjective != null)
            {
                // The current objective is stopped before the new one is set, so the two are never
                // tracked together.
                charObjectives.StopTrackingCurrentObjective(false);
            }

            // DropDown.value is valid here because the options were added from mAllObjectiveNames
            // in the same order.
            string newObjectiveName = mAllObjectiveNames[DropDown.value];
            ObjectiveAssetDefinition newObjectiveToAdd = mNameToObjectiveMapping[newObjectiveName];

            CharacterSpecificObjective characterSpecificObj = newObjectiveToAdd as CharacterSpecificObjective;
            // A failed request test only logs a warning; the objective is still set below.
            if (characterSpecificObj != null && !characterSpecificObj.CanBeRequested(charObjectives.gameObject))
            {
                Debug.LogWarning("Attempting to add a character objective to a character that fails the request test");
            }

            charObjectives.DebugSetCurrentObjective(newObjectiveToAdd);
        }

        private Dictionary<string, ObjectiveAssetDefinition> mNameToObjectiveMapping = new Dictionary<string, ObjectiveAssetDefinition>();
        private List<string> mAllObjectiveNames;
    }
}
