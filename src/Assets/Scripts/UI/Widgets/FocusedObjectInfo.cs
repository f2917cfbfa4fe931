using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets.Abilities;
using Assets.Scripts.UI.Widgets.InteractionQueue;
using TMPro;

#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    public class FocusedObjectInfo : MonoBehaviour, IGlobalEventHandler
    {
        private static GlobalEventType[] sListenedEvents = 
        {
            GlobalEventType.kProfessionInfoChanged,
            GlobalEventType.kObjectReferenceDestroyed,
            GlobalEventType.kMoodBandChanged,
            GlobalEventType.kRelationshipTypeChanged,
            GlobalEventType.kObjectUpgraded
        };

        public LocalizedString NothingSelectedText;

        public GameObject ObjectSelectionPanel;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Description;
        public AbilitiesGrid AbilitiesPanel;
        public Sprite DefaultPortrait;
        
        [Header("Character Specific Visuals")]
        public SelectableCharacterButton FocusButton;
        public Image Thumbnail;
        public Button LevelUpButton;
        public BuffListWidget BuffList;
        public CharacterInfoPanel CharacterInfo;
        public InteractionQueuePanel InteractionQueue;

        private bool mReady = false;
        private int mFocusedInstanceId = 0;

        // Use this for initialization
        private void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kSelectedFocusCharacterChanged, gameObject);

            Thumbnail.alphaHitTestMinimumThreshold = 0.01F;

            // init
            UpdateFocusedObjectInfo(null);
            LevelUpButton.onClick.AddListener(OnLevelUpButtonClicked);

            mReady = true;
        }

        private void OnEnable()
        {
            if (mReady)
            UpdateFocusedObjectInfo(Services.UI.GetSelectedObject());
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            switch (eventType)
            {
                case GlobalEventType.kObjectReferenceDestroyed:
                    UpdateFocusedObjectInfo(null);
                    break;
                case GlobalEventType.kRelationshipTypeChanged:
                {
                    var eventGameObject = eventData as GameObjectEventData;

                    var focused = Services.UI.GetSelectedObject();
                    var triggeringGameObject = eventGameObject.TriggeringGameObject;
                    if (triggeringGameObject != null)
                    {
                        var relationshipTypeData = focused.GetRelationshipTuning(triggeringGameObject);
                        if (relationshipTypeData != null && !relationshipTypeData.MessageOnChange.IsEmpty)
                        {
                            var message = Localization.LocalizeString(relationshipTypeData.MessageOnChange, focused, triggeringGameObject);
                            Services.Town.AddMessage(new TownManager.TownMessage(message, focused.GetObjectId(), 
                                relationshipTypeData.RelType > 0 ? TownManager.TownMessage.MessageType.Positive : TownManager.TownMessage.MessageType.Negative
                            ), true);
                        }
                    }
                    break;
                }
                default:
                    UpdateFocusedObjectInfo(Services.UI.GetSelectedObject());
                    break;
            }
        }

        private void UpdateFocusedObjectInfo(GameObject focusedObject)
        {
            Name.text = string.Empty;
            Description.text = Localization.LocalizeString(NothingSelectedText);
            FocusButton.SetCharacter(System.Guid.Empty, false);
            LevelUpButton.gameObject.SetActive(false);
            CharacterInfo.TryUpdateDisplayedCharacter(focusedObject);

            if (mFocusedInstanceId != 0)
            {
                // remove listeners from last focused object
                int myId = gameObject.GetInstanceID();
                foreach (var eventType in sListenedEvents)
                {
                    Services.EventsManager.RemoveListener(eventType, myId, mFocusedInstanceId);
                }
            }
            
            if (focusedObject == null)
            {
                ObjectSelectionPanel.SetActive(false);
                AbilitiesPanel.ShowAbilities(null);
                BuffList.DisplayBuffsFor(null);
                InteractionQueue.ShowInteractions(null);
            }
            else
            {
                mFocusedInstanceId = focusedObject.GetInstanceID();
                
                ObjectSelectionPanel.SetActive(true);

                Name.text = Localization.GetName(focusedObject);
                Description.text = Localization.GetDescription(focusedObject);
                var characterInstanceComponent = focusedObject.GetComponent<CharacterInstanceComponent>();
                if (characterInstanceComponent != null)
                {
                    FocusButton.SetCharacter(characterInstanceComponent.Description.GuidId, false);

                    var profession = characterInstanceComponent.Profession;
                    if (profession != null && profession.IsUpgradeAvailable)
                    {
                        LevelUpButton.gameObject.SetActive(true);
                    }
                }
                else
                {
                    FocusButton.ThumbnailImage.sprite = DefaultPortrait;
                    FocusButton.gameObject.SetActive(true);
                }

                // listen for changes
                foreach (var eventType in sListenedEvents)
                {
                    Services.EventsManager.AddListener(eventType, gameObject, mFocusedInstanceId);
                }
                AbilitiesPanel.ShowAbilities(focusedObject);
                BuffList.DisplayBuffsFor(focusedObject);
                InteractionQueue.ShowInteractions(focusedObject);
            }
        }

        private void OnLevelUpButtonClicked()
        {
            var characterInstanceComponent = Services.UI.GetSelectedObject().GetComponent<CharacterInstanceComponent>();
            if (characterInstanceComponent != null)
                Services.UI.ShowLevelUpDialog(characterInstanceComponent.Description);
        }
    }
}
