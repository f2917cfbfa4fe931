/*
 * Shows and keeps current a details panel for the selected character: stats, armor, traits,
 * health, mood, accessory, profession, apprentice links, relationships, buffs, interaction queue
 * and objectives. OnStartup must run first, because it wires the buttons and captures the queue
 * position and placeholder thumbnail that later layout and apprentice code fall back to.
 * ShowDetails subscribes to a fixed event list and calls TryUpdateDisplayedCharacter, which caches
 * the character's description component in mDisplayedCharacter, sets up the profession and
 * apprentice controls and the relationship panel, then hands off to DoOtherUpdates for the rest.
 * OnEvent repeats this refresh when any listened event arrives. Picking a new apprentice is
 * delegated to the character-select UI state through a nested controller that queues the offer
 * interaction.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Objectives;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Citizens;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Inventory;
using Assets.Scripts.UI.Widgets.InteractionQueue;
using Assets.Scripts.UI.Widgets.Objectives;
using ModelShark;
using System;
using System.Collections.Generic;
using Assets.Scripts.Interactions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Details
{
    /// <summary>
    /// Accepts only objects that carry a CharacterInstanceComponent (see ValidForObject); most
    /// other sections read components from the description object rather than the spawned instance.
    /// </summary>
    public class CharacterDetailsWidget : BaseDetailsWidget
    {
        public SelectableCharacterButton FocusButton;
        public BuffListWidget BuffList;
        public InteractionQueuePanel InteractionQueue;
        public Button EditNameButton;
        public TMP_InputField CharacterNameInput;

        [Header("HP, EXP, Stat displays")]
        public Slider HealthSlider;
        public TextMeshProUGUI HealthValue;
        public Slider ExperienceSlider;
        public TextMeshProUGUI ExperienceValue;
        public GameObject ArmorStatDisplay;
        public SingleStatDisplay[] StatDisplays;
        public TextMeshProUGUI ArmorText;

        [Header("Trait & Mood displays")]
        public Image[] TraitIcons;
        public Image MoodIcon;
        public ModelShark.TooltipTrigger MoodTooltip;
        public Image MoodBackground;
        public CharacterObjectiveBalloon ObjectivesBalloon;

        [Header("Profession")]
        public Image ProfessionIcon;
        public TextMeshProUGUI ProfessionLevelText;
        public GameObject ProfessionContainer;
        public Button LevelUpButton;
        public GameObject LevelUpAvailableIndicator;

        [Header("Apprentices")]
        public Button ViewApprenticeButton;
        public ModelShark.TooltipTrigger ApprenticeTooltip;
        public Image ApprenticeThumbnail;
        public LocalizedString SelectApprenticeInstructionDesc;
        public LocalizedString NoApprenticeTooltipTitle;
        public LocalizedString NoApprenticeTooltipDesc;
        public LocalizedString HasApprenticeTooltipTitle;
        public LocalizedString HasApprenticeTooltipDesc;
        public LocalizedString IsApprenticeTooltipTitle;
        public LocalizedString IsApprenticeTooltipDesc;
        public ConfirmDialog.Tuning RemoveApprenticeDialog;

        [Header("Relationship panel")]
        public CharacterListPanel RelationshipPanel;
        public Button ShowRelationshipsButton;
        /// <summary>
        /// Anchored Y used for the interaction queue while the relationship panel is open; X stays
        /// at the default captured in OnStartup.
        /// </summary>
        public float InteractionQueueYPosWithRelVisible;

        [Header("Accessory display")]
        public Button AccessoryButton;
        public ModelShark.TooltipTrigger AccessoryTooltip;
        public Image AccessoryIcon;
        public LocalizedString AccessoryDescription;

        /// <summary>
        /// Objects that share screen space with the relationship panel: SetRelationshipsShown hides
        /// them when the panel opens and shows them when it closes.
        /// </summary>
        public GameObject[] ExclusiveWithRelationshipsPanel;

        /// <summary>
        /// Null whenever the selection is not a character, which also deactivates the widget; the
        /// apprentice click handlers read it without a null check and depend on that hidden state.
        /// </summary>
        private CharacterDescriptionComponent mDisplayedCharacter;
        /// <summary>
        /// The user's last toggle choice; it outlives character changes and is reapplied to each
        /// new character that has visible relationship buttons.
        /// </summary>
        private bool mRelationshipsShownByDefault = false;
        /// <summary>
        /// Captured once in OnStartup and restored whenever the relationship panel closes.
        /// </summary>
        private Vector2 mDefaultInteractionQueuePos;
        /// <summary>
        /// Whatever sprite the thumbnail has at startup, reused as the placeholder whenever no
        /// apprentice or master id resolves.
        /// </summary>
        private Sprite mNoApprenticeSprite;

        /// <summary>
        /// Subscribed on each ShowDetails; in OnEvent every one of these except
        /// kRelationshipTypeChanged triggers a full TryUpdateDisplayedCharacter on the current
        /// selection.
        /// </summary>
        private static GlobalEventType[] sListenedEvents =
        {
            GlobalEventType.kProfessionInfoChanged,
            GlobalEventType.kProfLevelOrTalentsChanged,
            GlobalEventType.kObjectReferenceDestroyed,
            GlobalEventType.kMoodBandChanged,
            GlobalEventType.kRelationshipTypeChanged,
            GlobalEventType.kObjectUpgraded,
            GlobalEventType.kEquipmentChanged,
            GlobalEventType.kApprenticeshipChanged
        };

        /// <summary>
        /// Drives the character-select state while a master picks an apprentice: CanSelect limits
        /// targets to Villager-profession characters, and OnFinalizeSelect starts the offer.
        /// </summary>
        private class SelectApprenticeController : InCharacterSelectState.ICardSelectController
        {
            private CharacterDescriptionComponent mActorDesc;

            public SelectApprenticeController(CharacterDescriptionComponent actor, string desc)
            {
                mActorDesc = actor;
                InstructionBodyStr = desc;
            }

            public string InstructionBodyStr { get; private set; }

            public bool CanSelect(GameObject target)
            {
                // Requires every candidate target to carry a CharacterInstanceComponent, since the
                // result of GetComponent is dereferenced directly.
                return (target.GetComponent<CharacterInstanceComponent>().Profession.CurrentProfessionType == ProfessionType.Villager);
            }

            public void OnExit() { }

            public void OnFinalizeSelect(GameObject target)
            {
                // With a null actor, finalizing a selection has no effect.
                if (mActorDesc != null)
                {
                    Guid apprenticeId = target.GetComponent<CharacterInstanceComponent>().Description.GuidId;
                    // Order here is relationship update, then the user-directed offer interaction,
                    // then recording the desired apprentice; OnApprenticeButtonRightClick later
                    // checks DesiredApprentice to clear it and cancel queued
                    // Social_OfferApprenticeship interactions.
                    mActorDesc.GetComponent<RelationshipComponent>().UpdateRelationship(apprenticeId, RelationshipTuning.RelChangeType.NoChange, null);

                    InteractionData data = new InteractionData(mActorDesc.Instantiated.gameObject, target, Interaction.InteractionPriority.USER_DIRECTED);
                    GlobalGameData.Tuning.OfferApprenticeshipInteraction.Queue(data, true);

                    ProfessionComponent profComp = mActorDesc.GetComponent<ProfessionComponent>();
                    profComp.SetDesiredApprentice(apprenticeId);
                }
            }
        }

        /// <summary>
        /// Wires the three mandatory buttons and captures layout defaults; SetRelationshipsShown
        /// reads mDefaultInteractionQueuePos, so this must run before any panel toggle.
        /// </summary>
        public override void OnStartup()
        {
            LevelUpButton.onClick.AddListener(OnLevelUpButtonClicked);
            ShowRelationshipsButton.onClick.AddListener(ToggleRelationshipPanel);
            ViewApprenticeButton.onClick.AddListener(OnApprenticeButtonClicked);

            // The name input and edit button are optional and null-checked; the other serialized
            // references are used as though always assigned.
            if (CharacterNameInput != null)
            {
                CharacterNameInput.onEndEdit.AddListener(OnNameChanged);
            }

            if (EditNameButton != null)
            {
                EditNameButton.onClick.AddListener(ShowEditNameInput);
            }

            RectTransform qTransform = InteractionQueue.transform as RectTransform;
            mDefaultInteractionQueuePos = qTransform.anchoredPosition;

            mNoApprenticeSprite = ApprenticeThumbnail.sprite;
        }

        public override bool ValidForObject(GameObject obj)
        {
            return (obj.GetComponent<CharacterInstanceComponent>() != null);
        }

        /// <summary>
        /// Calls the base first, then subscribes the listed events, then fills the display for the
        /// new object.
        /// </summary>
        public override void ShowDetails(GameObject obj)
        {
            base.ShowDetails(obj);

            foreach (GlobalEventType eventType in sListenedEvents)
            {
                ListenToEvent(eventType);
            }

            TryUpdateDisplayedCharacter(obj);
        }

        public override void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            base.OnEvent(eventType, eventData);

            // A relationship-type change does not rebuild the whole panel: it may post a town
            // message, then refreshes only the DoOtherUpdates sections and the relationship list.
            if (eventType == GlobalEventType.kRelationshipTypeChanged)
            {
                var abEventData = eventData as GameObjectEventData;
                // The pair is the currently selected character (A) and the event's triggering
                // object (B); the tuning is looked up for that ordered pair.
                GameObject charA = Services.UI.GetSelectedObject();
                GameObject charB = abEventData.TriggeringGameObject;
                if (charB != null)
                {
                    RelationshipTuning.RelationshipTypeData data = RelationshipComponent.GetRelationshipTuning(charA, charB);

                    if (data != null)
                    {
                        // Generate message for relationship change
                        if (!data.MessageOnChange.IsEmpty)
                        {
                            string msg = Localization.LocalizeString(data.MessageOnChange, 
                                new object[] { charA, charB }); 
                            // Message tone comes from the relationship type's integer value: above
                            // zero is Positive, while zero or below is Negative, so a type whose
                            // value is 0 produces a Negative message.
                            Services.Town.AddMessage(new TownManager.TownMessage(msg, Utils.GetObjectId(charA), 
                                ((int)data.RelType > 0 ? TownManager.TownMessage.MessageType.Positive : TownManager.TownMessage.MessageType.Negative)), true);
                        }
                    }
                }
                DoOtherUpdates();
                UpdateRelationshipPanel();
            }
            else
            {
                // Refreshes using the current UI selection, not the event payload, so if the
                // selection is no longer a character the widget hides itself.
                TryUpdateDisplayedCharacter(Services.UI.GetSelectedObject());
            }
        }

        /// <summary>
        /// End-edit handler: the name is taken from the input field's text, then the label is set
        /// from the character's stored FullName and the label/input/button visibility swaps back
        /// from editing mode.
        /// </summary>
        public void OnNameChanged(string newStr)
        {
            GameObject currentCharacter = Services.UI.GetSelectedObject();
            if (currentCharacter == null)
            {
                return;
            }

            CharacterInstanceComponent inst = currentCharacter.GetComponent<CharacterInstanceComponent>();
            if (inst == null)
            {
                return;
            }

            inst.SetFullName(CharacterNameInput.text);

            Name.text = inst.Description.FullName;
            Name.gameObject.SetActive(true);
            CharacterNameInput.gameObject.SetActive(false);
            if (EditNameButton != null)
            {
                EditNameButton.gameObject.SetActive(true);
            }

            // Stop the input from being selected.
            if (!EventSystem.current.alreadySelecting)
                EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Only reachable through EditNameButton's listener, which is added only when that button
        /// exists; it swaps the label for the input and focuses it so typing can start immediately.
        /// </summary>
        private void ShowEditNameInput()
        {
            Name.gameObject.SetActive(false);
            CharacterNameInput.gameObject.SetActive(true);
            EditNameButton.gameObject.SetActive(false);
            EventSystem.current.SetSelectedGameObject(CharacterNameInput.gameObject);
        }

        private void OnLevelUpButtonClicked()
        {
            Services.UI.ShowLevelUpDialog(mDisplayedCharacter);
        }

        /// <summary>
        /// The list is rebuilt only when opening; closing just hides it, and SetRelationshipsShown
        /// also stores the new choice.
        /// </summary>
        private void ToggleRelationshipPanel()
        {
            if (!mRelationshipsShownByDefault)
            {
                UpdateRelationshipPanel();
            }
            SetRelationshipsShown(!mRelationshipsShownByDefault);
        }

        /// <summary>
        /// Also overwrites the stored preference, so a forced hide for a character with no visible
        /// relationship buttons leaves the panel closed for later characters until the user toggles
        /// it again.
        /// </summary>
        private void SetRelationshipsShown(bool isShown)
        {
            bool showRelationships = isShown;

            mRelationshipsShownByDefault = isShown;
            RelationshipPanel.gameObject.SetActive(showRelationships);

            foreach (GameObject obj in ExclusiveWithRelationshipsPanel)
            {
                obj.SetActive(!showRelationships);
            }

            RectTransform qTransform = InteractionQueue.transform as RectTransform;
            // For example, with a default position of (10, -200) and
            // InteractionQueueYPosWithRelVisible of -350, opening the panel moves the queue to
            // (10, -350) and closing it returns it to (10, -200).
            qTransform.anchoredPosition = (showRelationships) ? new Vector2(mDefaultInteractionQueuePos.x, InteractionQueueYPosWithRelVisible) : mDefaultInteractionQueuePos;
        }

        public void TryUpdateDisplayedCharacter(GameObject newCharacter)
        {
            // Cleared first so that a null or non-character object ends with a null reference, a
            // hidden widget and an objectives balloon reset to null.
            mDisplayedCharacter = null;
            if ((newCharacter != null) && (newCharacter.GetComponent<CharacterInstanceComponent>() != null))
            {
                mDisplayedCharacter = newCharacter.GetComponent<CharacterInstanceComponent>().Description;

                if (mDisplayedCharacter != null && CharacterNameInput != null)
                {
                    // Prefills the rename field with the localized current name so editing starts
                    // from it.
                    CharacterNameInput.text = Localization.GetName(mDisplayedCharacter.gameObject);
                }
                FocusButton.SetCharacter(mDisplayedCharacter.GuidId);
                ProfessionComponent profession = (mDisplayedCharacter.GetComponent<ProfessionComponent>());
                if (profession != null)
                {
                    // This only switches the button on; DoOtherUpdates, called at the end, sets
                    // the same button from the same condition, including switching it off.
                    if (profession.CurrentProfessionTuning.TalentTree != null || profession.IsUpgradeAvailable)
                    {
                        LevelUpButton.gameObject.SetActive(true);
                        LevelUpAvailableIndicator.SetActive(profession.IsUpgradeAvailable);
                    }

                    Guid apprenticeId = profession.MasterId;
                    LocalizedString tooltipTitle;
                    LocalizedString tooltipDesc;
                    bool canViewApprentice = false;
                    // A non-empty MasterId marks this character as an apprentice; apprenticeId
                    // then holds the master's id, so the thumbnail, tooltip and button all refer
                    // to the master.
                    if (apprenticeId != Guid.Empty) // this is an apprentice
                    {
                        canViewApprentice = true;
                        tooltipTitle = IsApprenticeTooltipTitle;
                        tooltipDesc = IsApprenticeTooltipDesc;
                    }
                    else
                    {
                        // For a master, the button stays usable when there is no apprentice (it
                        // starts selection) or when an apprentice id resolves; if HasNoApprentice
                        // is false but GetApprentice returns Guid.Empty, the button is hidden.
                        bool noApprentice = profession.HasNoApprentice();
                        tooltipTitle = (noApprentice) ? NoApprenticeTooltipTitle : HasApprenticeTooltipTitle;
                        tooltipDesc = (noApprentice) ? NoApprenticeTooltipDesc : HasApprenticeTooltipDesc;

                        apprenticeId = profession.GetApprentice(true);
                        canViewApprentice = noApprentice || apprenticeId != Guid.Empty;
                    }

                    GameObject apprentice = null;
                    if (apprenticeId != Guid.Empty)
                    {
                        // The description found for a non-empty id is dereferenced without a null
                        // check, so the id must resolve in CharactersData.
                        CharacterDescriptionComponent apprenticeDesc = GlobalGameData.Instance.CharactersData.GetCharacterDescription(apprenticeId);
                        apprentice = apprenticeDesc.gameObject;
                        ApprenticeThumbnail.sprite = apprenticeDesc.GetThumbnail(ThumbnailService.ThumbnailType.Portrait);
                    }
                    else
                    {
                        ApprenticeThumbnail.sprite = mNoApprenticeSprite;
                    }
                    // The localized tooltip gets the apprentice or master object as its argument,
                    // or null when there is none.
                    ApprenticeTooltip.SetText("TitleText", Localization.LocalizeString(tooltipTitle, new object[] { apprentice }));
                    ApprenticeTooltip.SetText("BodyText", Localization.LocalizeString(tooltipDesc, new object[] { apprentice }));
                    ViewApprenticeButton.gameObject.SetActive(canViewApprentice);
                }

                BuffList.DisplayBuffsFor(newCharacter);
                InteractionQueue.ShowInteractions(newCharacter);
                UpdateRelationshipPanel();
                // The stored preference is honored only when the panel has something to list;
                // otherwise it is forced closed.
                if (RelationshipPanel.NumVisibleButtons > 0)
                {
                    SetRelationshipsShown(mRelationshipsShownByDefault);
                }
                else
                {
                    SetRelationshipsShown(false);
                }
            }
            gameObject.SetActive(mDisplayedCharacter != null);

            if (ObjectivesBalloon != null)
            {
                ObjectivesBalloon.SetCharacter(mDisplayedCharacter);
            }

            // Runs even when no character is displayed; DoOtherUpdates returns early in that case.
            DoOtherUpdates();
        }

        /// <summary>
        /// Collects the CharacterB id of each relationship whose character still resolves through
        /// CharacterManager, so entries for characters that no longer resolve never become buttons.
        /// </summary>
        public void UpdateRelationshipPanel()
        {
            if (mDisplayedCharacter == null)
            {
                return;
            }
            RelationshipComponent component = mDisplayedCharacter.GetComponent<RelationshipComponent>();
            if (component == null)
            {
                return;
            }
            
            List<Guid> characters = new List<Guid>();
            foreach (Relationship r in component.GetRelationships())
            {
                if (Services.CharacterManager.GetCharacterDescription(r.CharacterB) != null)
                {
                    characters.Add(r.CharacterB);
                }
            }
            RelationshipPanel.UpdateButtons(characters);
        }

        /// <summary>
        /// Returns true only when an accessory is equipped, and the caller uses that to show or
        /// hide AccessoryButton; while an UnequipItem interaction sits in the queue the button is
        /// non-interactable, which prevents queuing a second unequip.
        /// </summary>
        private bool UpdateAccessoryInfo(CharacterInstanceComponent charInst)
        {
            EquipmentRendererComponent renderer = charInst.GetComponent<EquipmentRendererComponent>();
            if (renderer != null)
            {
                GameObject accessory = renderer.GetEquippedInSlot(EquipmentSlot.ACCESSORY);
                if (accessory != null)
                {
                    CatalogInfo accessoryInfo = Services.Catalog.GetCatalog(accessory);
                    AccessoryTooltip.SetText("TitleText", Localization.LocalizeString(accessoryInfo.Name));
                    AccessoryTooltip.SetText("BodyText", Localization.LocalizeString(accessoryInfo.Description) + "<br><br><i>" + Localization.LocalizeString(AccessoryDescription) + "</i>");
                    AccessoryIcon.sprite = accessoryInfo.Icon;

                    InteractionQueueComponent queue = charInst.GetComponent<InteractionQueueComponent>();
                    if (queue.HasInteractionWithDefinitionOfType(typeof(UnequipItem)))
                    {
                        AccessoryButton.interactable = false;
                    }
                    else
                    {
                        AccessoryButton.interactable = true;
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Queues a self-targeted, user-directed unequip of the accessory slot via AddNext;
        /// UpdateAccessoryInfo then keeps the button disabled while it is pending.
        /// </summary>
        public void OnAccessoryButtonClicked()
        {
            if (mDisplayedCharacter == null)
            {
                return;
            }
            if (mDisplayedCharacter.Instantiated == null)
            {
                return;
            }

            CharacterInstanceComponent inst = mDisplayedCharacter.Instantiated;
            InteractionQueueComponent queue = inst.GetComponent<InteractionQueueComponent>();
            InteractionData data = new InteractionData(inst.gameObject, inst.gameObject, Interaction.InteractionPriority.USER_DIRECTED);
            UnequipItem.UnequipItemInteraction interaction = GlobalGameData.Tuning.UnequipInteraction.CreateAndSetupInstance(data) as UnequipItem.UnequipItemInteraction;
            interaction.SlotToUnequip = EquipmentSlot.ACCESSORY;
            queue.AddNext(interaction);
        }

        /// <summary>
        /// Description-level components (stats, relationships, traits, profession) are refreshed
        /// whenever a character is set, but health, mood and the accessory need the spawned
        /// instance, so without one those sections keep whatever they last showed.
        /// </summary>
        private void DoOtherUpdates()
        {
            if (mDisplayedCharacter == null)
            {
                return;
            }

            StatisticComponent statComp = mDisplayedCharacter.GetComponent<StatisticComponent>();
            if (statComp != null)
            {
                for (int i = 0; i < StatDisplays.Length; i++)
                {
                    StatDisplays[i].UpdateDisplay(statComp, false, false);
                }

                float armor = statComp.GetStatValue(StatType.ARMOR);
                // Mathf.RoundToInt rounds halves to even, so an armor of 0.4 or 0.5 rounds to 0
                // and hides the armor display, while 1.5 shows as 2.
                int armorRounded = Mathf.RoundToInt(armor);
                ArmorText.text = armorRounded.ToString();
                ArmorStatDisplay.SetActive(armorRounded != 0);
            }

            RelationshipComponent relComp = mDisplayedCharacter.GetComponent<RelationshipComponent>();
            // Uses the raw relationship count, whereas the panel list leaves out characters that
            // no longer resolve, so the button can be interactable while the list is empty.
            bool showRelButton = (relComp != null) && (relComp.NumRelationships() > 0);
            ShowRelationshipsButton.interactable = showRelButton;

            TraitComponent traitComp = mDisplayedCharacter.GetComponent<TraitComponent>();
            CharacterInstanceComponent inst = mDisplayedCharacter.Instantiated;

            if (traitComp != null)
            {
                int numTraitsToPopulate = 0;
                // Capacity is the number of icon slots: with 3 icons and 5 traits only the first 3
                // traits in GetAllTraits order are shown, and with 1 trait slots 1 and 2 are
                // cleared and disabled.
                int maxNumTraitsToShow = TraitIcons.Length;

                // Trait names and descriptions are localized against the spawned instance when
                // there is one, otherwise against the description object.
                GameObject instOrDesc = (inst != null) ? inst.gameObject : traitComp.gameObject;
                foreach (TraitType traitType in traitComp.GetAllTraits())
                {
                    if (numTraitsToPopulate >= maxNumTraitsToShow)
                    {
                        break;
                    }

                    TraitDefinition def = TraitDefinition.GetTraitDefinition(traitType);
                    TraitIcons[numTraitsToPopulate].sprite = def.Icon;
                    TraitIcons[numTraitsToPopulate].enabled = true;
                    ModelShark.TooltipTrigger text = TraitIcons[numTraitsToPopulate].GetComponent<ModelShark.TooltipTrigger>();
                    text.enabled = true;
                    text.SetText("TitleText", Localization.LocalizeString(def.Name, instOrDesc));
                    string description = def.GetDetailedDescription(instOrDesc);
                    text.SetText("BodyText", description);
                    numTraitsToPopulate++;
                }

                for (int i = numTraitsToPopulate; i < maxNumTraitsToShow; i++)
                {
                    TraitIcons[i].sprite = null;
                    TraitIcons[i].enabled = false;
                }
            }

            if (inst != null)
            {
                MotiveComponent motiveComp = inst.GetComponent<MotiveComponent>();
                if (motiveComp != null)
                {
                    // Get the Health data
                    MotiveIntensityPair healthData = motiveComp.GetMotiveData(Motive.HEALTH);
                    if (healthData != null)
                    {
                        // Health is rounded up, so 7.2 shows as 8; the label reads back from the
                        // slider, so it reflects the slider's clamping to maxValue (a value of 12
                        // with max 10 shows 10/10).
                        int healthRoundedUp = Mathf.CeilToInt(healthData.Value);
                        HealthSlider.maxValue = healthData.MaxValueWithOverride;
                        HealthSlider.value = healthRoundedUp;
                        HealthValue.text = HealthSlider.value.ToString() + "/" + HealthSlider.maxValue.ToString();
                    }
                }

                MoodTrackerComponent moodTracker = inst.GetComponent<MoodTrackerComponent>();
                if (moodTracker != null)
                {
                    MoodTuning.MoodBand mood = moodTracker.CurrentMoodBand;
                    if (mood != null)
                    {
                        MoodIcon.sprite = mood.Icon;
                        string moodName = Localization.LocalizeString(mood.Name);
                        // The title combines the mood band's localized name with the numeric mood
                        // value through the MoodNameWrapper format.
                        MoodTooltip.SetText("TitleText", Localization.LocalizeString(GlobalGameData.Tuning.MoodData.MoodNameWrapper, new object[] { moodName, moodTracker.MoodValue }));
                        MoodTooltip.SetText("BodyText", Localization.LocalizeString(mood.Description));
                        if (MoodBackground != null)
                        {
                            MoodBackground.color = mood.UIColor;
                        }
                    }
                }

                AccessoryButton.gameObject.SetActive(UpdateAccessoryInfo(inst));
            }

            ProfessionComponent professionComp = mDisplayedCharacter.GetComponent<ProfessionComponent>();
            if (professionComp != null)
            {
                ProfessionAssetDefinition professionDef = professionComp.CurrentProfessionTuning;

                bool canEarnExperience = professionComp.CanEarnExperience();
                // The whole experience row, the slider's parent, is hidden for professions that
                // cannot earn experience.
                ExperienceSlider.transform.parent.gameObject.SetActive(canEarnExperience);
                if (canEarnExperience)
                {
                    ExperienceSlider.maxValue = professionComp.GetExperienceTillNextLevel();
                    // With level-ups pending the bar is drawn full; for example, with 100 needed
                    // and 40 current it shows 100/100 instead of 40/100.
                    ExperienceSlider.value = ((professionComp.HasLevelUpsAvailable) ? ExperienceSlider.maxValue : professionComp.CurrentExperience);
                    ExperienceValue.text = ExperienceSlider.value.ToString() + "/" + ExperienceSlider.maxValue.ToString();
                }

                LevelUpButton.gameObject.SetActive(professionComp.IsUpgradeAvailable || professionDef.TalentTree != null);
                LevelUpAvailableIndicator.SetActive(professionComp.IsUpgradeAvailable);

                ProfessionIcon.sprite = professionDef.Icon;
                ProfessionIcon.enabled = (ProfessionIcon.sprite != null);
                // Professions that disallow level-ups get an empty level text and its parent
                // hidden; the container's visibility follows whether the profession has an icon.
                ProfessionLevelText.text = professionDef.AllowLevelUps ? professionComp.Level.ToString() : string.Empty;
                ProfessionLevelText.transform.parent.gameObject.SetActive(professionDef.AllowLevelUps);
                ProfessionContainer.SetActive(ProfessionIcon.enabled);

                ModelShark.TooltipTrigger tooltipTrigger = ProfessionIcon.GetComponent<ModelShark.TooltipTrigger>();
                professionDef.FormatTooltip(tooltipTrigger, mDisplayedCharacter.gameObject);
            }

            // Objectives
            if (ObjectivesBalloon != null)
            {
                ObjectivesBalloon.UpdateDisplay();

                // The tip is attempted only after UpdateDisplay, when the balloon background is
                // actually active in the hierarchy.
                if (ObjectivesBalloon.ObjectiveBalloonBackground.gameObject.activeInHierarchy)
                {
                    Services.Tips.TryTriggerTip("Tip_Requests");
                }
            }
        }

        /// <summary>
        /// With no apprentice, this moves into the character-select state and then attaches the
        /// controller to the new current state; the transition must come first so GetCurrentState
        /// returns that state. Otherwise the camera zooms to the current apprentice if it resolves
        /// to a character.
        /// </summary>
        private void OnApprenticeButtonClicked()
        {
            ProfessionComponent profComp = mDisplayedCharacter.GetComponent<ProfessionComponent>();
            if (profComp.HasNoApprentice())
            {
                SelectApprenticeController controller = new SelectApprenticeController(mDisplayedCharacter, Localization.LocalizeString(SelectApprenticeInstructionDesc, new object[] { mDisplayedCharacter.gameObject }));
                Services.UI.TransitionToState(StateType.IN_CHAR_SELECT);
                (Services.UI.GetCurrentState() as InCharacterSelectState).SetController(controller);
            }
            else
            {
                Guid apprenticeId = profComp.GetApprentice(true);
                GameObject apprentice = Services.CharacterManager.GetCharacter(apprenticeId);
                if (apprentice != null)
                {
                    Services.UI.RequestCameraZoomToTarget(apprentice);
                }
            }
        }

        /// <summary>
        /// Right-click is checked in priority order: a pending desired apprentice is cleared and
        /// its offer interactions cancelled; otherwise an existing apprentice, or failing that this
        /// character's master, is released after the user confirms the dialog.
        /// </summary>
        public void OnApprenticeButtonRightClick()
        {
            ProfessionComponent profComp = mDisplayedCharacter.GetComponent<ProfessionComponent>();
            Guid apprenticeId = profComp.GetApprentice(true);
            if (profComp.DesiredApprentice != Guid.Empty)
            {
                profComp.SetDesiredApprentice(Guid.Empty);

                // cancel any of their offer_request interactions that are queued or active
                InteractionQueueComponent queue = mDisplayedCharacter.Instantiated.GetComponent<InteractionQueueComponent>();
                if (queue != null)
                {
                    queue.CancelAllInteractionsOfType<Assets.Scripts.Interactions.AssetDefinitions.Social_OfferApprenticeship>();
                }
            }
            else if (apprenticeId != Guid.Empty)
            {
                RemoveApprenticeDialog.Show(() =>
                {
                    // mDisplayedCharacter is read when the confirmation runs, not when the dialog
                    // opens, while apprenticeId was fixed before the dialog was shown.
                    EndApprenticeship(mDisplayedCharacter.GuidId, apprenticeId);
                });
            }
            else if (profComp.MasterId != Guid.Empty)
            {
                RemoveApprenticeDialog.Show(() =>
                {
                    // Roles are swapped here: the master is the other character and the displayed
                    // character is the apprentice.
                    EndApprenticeship(profComp.MasterId, mDisplayedCharacter.GuidId);
                });
            }
        }

        /// <summary>
        /// Removal always goes through the master's ProfessionComponent; a master id that does not
        /// resolve does nothing.
        /// </summary>
        private void EndApprenticeship(Guid master, Guid apprentice)
        {
            CharacterDescriptionComponent masterComponent = Services.CharacterManager.GetCharacterDescription(master);
            if (masterComponent != null)
            {
                masterComponent.GetComponent<ProfessionComponent>().RemoveApprentice(apprentice, true);
            }
        }
    }
}
