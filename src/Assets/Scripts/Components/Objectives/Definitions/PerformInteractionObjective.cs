using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Sylador/Objective/PerformInteractionObjective", order = 1)]
    public class PerformInteractionObjective : CharacterSpecificObjective
    {
        [Header("Perform Interaction Tuning")]

        // If any non-zero activities are listed here, then we require at least one of them to be available
        public LevelSpecificTuning.LevelActivities RequiredLevelActivities;
        public InteractionAssetDefinition RequiredInteraction;
        // If this is blank, we accept any target with the corresponding interaction
        public CatalogInfo RequiredTargetType;

        // If the player is asked to perform this activity more than once,
        // we'll wait until the player has completed it the required number of times before finishing the objective
        public int CountRequired = 1;

        // If specified, ALL buildings must be present for prereqs to be met
        [Tooltip("All buildings in the list must exist for the prereq to satisfy")]
        public CatalogInfo[] RequiredBuildings;

        /// <summary>
        /// Progress such as "2/5" is shown only for repeat objectives. Null means there is no
        /// progress text.
        /// </summary>
        public override string GetProgressText(GameObject owner)
        {
            if (CountRequired > 1)
            {
                var comp = owner.GetComponent<CharacterObjectivesComponent>();
                return comp.ObjectiveSaveNum.ToString() + "/" + CountRequired.ToString();
            }
            return null;
        }

        public override bool CanBeRequested(GameObject owner)
        {
            if (!base.CanBeRequested(owner))
                return false;

            // First check required interaction
            if (RequiredInteraction.RequireActorKnowsActivity != Professions.ProfessionActivity.None)
            {
                if (!Utils.CanPerformActivity(owner, RequiredInteraction.RequireActorKnowsActivity))
                    return false;
            }

            // Check level specific activity
            if (RequiredLevelActivities != LevelSpecificTuning.LevelActivities.None &&
                (Services.LevelTuning.AvailableActivites & RequiredLevelActivities) == 0)
            {
                return false; 
            }

            // If required buildings were specified, check if the player can do with building requirements
            if (RequiredBuildings != null && RequiredBuildings.Length > 0)
            {
                // If no buildings exist of this type, we can't do the objective
                foreach (var building in RequiredBuildings)
                {
                    if (Services.Town.GetPlacedObjectCount(building.AssetPath) <= 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        // Get the localized name for this objective (including any augments)

        public override string GetLocalizedName()
        {
            return Localization.LocalizeString(Name, RequiredTargetType, CountRequired);
        }

        // Get the localized description for this objective (including any augments)
        public override string GetLocalizedDescription()
        {
            return Localization.LocalizeString(Description, RequiredTargetType, CountRequired);
        }

        public override string GetTrackingDescription(GameObject owner)
        {
            if(!TrackingDescription.IsEmpty)
            {
               // additional details
               var comp = owner.GetComponent<CharacterObjectivesComponent>();
               return Localization.LocalizeString(TrackingDescription, RequiredTargetType, CountRequired, comp.ObjectiveSaveNum);
            }
            return GetLocalizedDescription();
        }

        /// <summary>
        /// Interaction events are judged from the finished interaction and may advance the repeat
        /// count. Any other event data falls back to what the owner is visibly doing right now.
        /// </summary>
        public override bool IsMet(GameObject owner, BaseEventData baseData)
        {
            // We check this very differently for someone who ISN'T the player.
            var eventData = baseData as InteractionEventData;

            if (eventData != null)
            {
                if (!eventData.WasSuccessful)
                    return false;

                // Repeated completions are counted only when this interaction matches and
                // succeeded. Failed or other interactions never advance the count.
                if (!eventData.InteractionData.Definition.Equals(RequiredInteraction))
                    return false;

                if(RequiredTargetType != null && !RequiredTargetType.AssetPath.Equals(eventData.TargetCatalogAssetPath))
                    return false;

                // See if we have a custom count we need to hit for this objective. Note that we
                // only factor this into successful completion (as in, we wait until the proper number of
                // completions before we consider the objective complete)
                if (CountRequired > 1)
                {
                    // If countrequired > 1, then we should have been asked to check after performing this a number of times.
                    var comp = owner.GetComponent<CharacterObjectivesComponent>();
                    // We only increment this if the character is actively doing the objective as we allow for characters to do other things in the meanwhile
                    if (!comp.AcceptedCurrentObjective)
                        return false;
                    // The count goes up before comparing, so the CountRequired-th successful
                    // completion is the one that returns true.
                    comp.IncrementSaveNum();

                    if (comp.ObjectiveSaveNum < CountRequired)
                        return false;
                }

                return true;
            }
            // This path never increments the saved count, so CountRequired is not applied here.
            var queue = owner.GetComponent<InteractionQueueComponent>();

            if (queue == null)
                return false;

            var visible = queue.CurrentVisibleInteraction;

            if (visible == null || !visible.Definition.Equals(RequiredInteraction))
                return false;

            if (RequiredTargetType != null)
            {
                GameObject targetObj = visible.Target;
                // If there is no target, or the target has no catalog entry, the path stays empty
                // before the comparison.
                string catalogPath = string.Empty;
                if (targetObj != null)
                {
                    var catInfo = Services.Catalog.GetCatalog(targetObj);
                    if (catInfo != null)
                        catalogPath = catInfo.AssetPath;
                }
                if(!RequiredTargetType.AssetPath.Equals(catalogPath))
                    return false;
            }

            return true;
        }
    }
}
