using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Events
{
    public enum GlobalEventType
    {
        kUnknown,                   // NONE
        kCharacterSelectChanged,    // NONE
        kObjectSelectChanged,       // NONE
        kGatherableChangedInInventory,  //NONE
        kObjectReferenceDestroyed,  // NONE
        kPlayerControllableCharacterAdded,  // NONE
        kPlayerControllableCharacterRemoved,  // NONE
        kInteractionQueueChanged,  // NONE
        kCharacterAddedOrRemoved,   // NONE
        kBuildingWallsUpChanged,    // NONE
        kPopulationLimitChanged,    // NONE
        kBuildingAdded,             // NONE
        kFactionMemberChanged,      // NONE
        kDayChanged,                // NONE
        kPopularityChanged,         // NONE
        kSelectedFocusCharacterChanged,  // NONE
        kHighlightedObjectChanged,  // NONE
        kDayNightChanged,           // NONE
        kObjectUpgraded,            // NONE
        kGameSpeedChanged,          // float
        kProfessionInfoChanged,     // NONE
        kUIStateChanged,            // NONE
        kZoneTriggered,             // NONE
        kObjectivesUpdated,         // NONE
        kTownApplicantsRefreshed,   // NONE
        kTownApplicantsChanged,     // NONE
        kSelectionGroupChanged,     // NONE
        kTownMessagesChanged,       // NONE
        kStatChanged,               // NONE
        kBuffsChanged,              // NONE
        kPostLevelLoadComplete,     // NONE
        kObjectPlaced,              // NONE
        kCraftRequestChanged,       // NONE
        kMoodBandChanged,           // NONE
        kTraitsChanged,             // NONE
        kRelationshipTypeChanged,   // NONE
        kCooldownsChanged,          // NONE
        kTownProfessionalsChanged,  // NONE
        kProfLevelOrTalentsChanged, // NONE
        kNewTownAbilitiesDetected,  // NONE
        kBuildPlacerChanged,        // NONE
        kTraitLearned,              // NONE
        kShowTownApplicantsWidget,  // NONE
        kWeatherChanged,            // NONE
        kCharacterObjectivesChanged,// NONE
        kTownCharacterObjectivesChanged,// NONE
        kOwnershipChanged,          // NONE
        kCharacterResidencyChanged, // NONE
        kInteractionSuccess,        // NONE
        kTownMessageDismissed,      // NONE
        kTurnedInQuestItem,         // NONE
        kTownDecorationsChanged,    // NONE
        kOwnedObjectUpgraded,      // NONE
        kCharacterObjectiveCompleted, //NONE
        kCombatStatusChanged,           //NONE
        kCharacterObjectiveUpdated,
        kGroupControlChanged,
        kThumbnailsRendered,            // NONE
        kThumbnailsInvalidated,            // NONE
        kGroupSelected,                 // NONE
        kEquipmentChanged,              // NONE
        kAbilitiesChanged,              // NONE
        kTownDirectiveChanged,          // NONE
        kCharacterDied,                 // NONE
        kInitializeLevel,                // NONE
        kApprenticeshipChanged,   //NONE
        kDelayedPlayerControllableCharacterAdded, //NONE
        kBuildingsChanged,
        kGlobalAssetUnlocked,
        kSeigedObjectDestroyed
    }

    public interface IGlobalEventHandler : IEventSystemHandler
    {
        void OnEvent(GlobalEventType eventType, BaseEventData eventData);
    }
}
