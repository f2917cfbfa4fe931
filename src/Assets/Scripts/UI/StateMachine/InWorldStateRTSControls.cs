/*
 * Runs the in-world mouse and keyboard controls: each OnUpdate casts a ray from the cursor into
 * the interactable layers, builds the interactions the selected characters could run on the hit
 * object, and sets cursor, outline and tooltip to match. The same update handles left-click
 * selection, double-click selection by profession and drag-rectangle selection. OnMouseOver caches
 * the hovered object and its interaction list in mDisplayedInteractionData, and
 * OnInteractClickDetected reads that cache, so an interact click acts on whatever the last update
 * hovered. OnInitialize must run before OnEnter because it creates the menu and rectangle drawer
 * that every other method uses. OnEnter subscribes to global events and rebuilds the sorted list
 * of playable character ids that ChangeSelectionIndex cycles through, and OnExit undoes both the
 * subscriptions and the UI activation.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets;
using ModelShark;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using UnityEngine.Localization;
using Trait = Assets.Scripts.Components.Trait;

namespace Assets.Scripts.UI.StateMachine
{
    /// <summary>
    /// Receives the four global events registered in OnEnter through OnEvent, and drives hover,
    /// click and selection logic for the IN_WORLD state.
    /// </summary>
    public class InWorldStateRTSControls : BaseState, IGlobalEventHandler
    {
        /// <summary>
        /// Prefab only; OnInitialize instantiates it once under HeadlinesParent and all later
        /// drawing goes through the copy in mSelectionDrawer.
        /// </summary>
        public MultiSelectRectangleDrawer SelectionRectanglePrefab;

        /// <summary>
        /// Prefab only; OnInitialize instantiates it under DialogContainer and the copy is kept in
        /// mInteractionMenu.
        /// </summary>
        public InteractionMenuWidget2 InteractionMenuPrefab;
        /// <summary>
        /// Maximum ray length in world units for the hover raycast; anything farther away is
        /// treated as a miss, which clears the tooltip and hover state.
        /// </summary>
        public float RaycastDistance = 400;

        /// <summary>
        /// A single shared tooltip whose TitleText and BodyText are rewritten for whichever object
        /// is hovered, so only one in-world tooltip can show at a time.
        /// </summary>
        public TooltipTrigger InWorldObjectTooltip;

        /// <summary>
        /// Used when at least one interaction is valid and the single interaction supplies no
        /// cursor of its own, or when several interactions are listed.
        /// </summary>
        public Texture2D MouseCursorInteractable;
        /// <summary>
        /// Used when the hovered object is selectable but no listed interaction is valid.
        /// </summary>
        public Texture2D MouseCursorSelectable;

        /// <summary>
        /// Activated on enter and deactivated on exit; null entries are skipped in both places.
        /// </summary>
        [Header("References")]
        public GameObject[] InWorldOnlyUIElements;

        /// <summary>
        /// Queued on a character from OnReSelectCharacter when a re-click passes the timing and
        /// chance checks.
        /// </summary>
        public PlayReaction BePetInteraction;

        [Header("Audio")]
        public AudioClip SoundInteractionSuccess;
        public AudioClip SoundNoInteractionsAvailable;
        public AudioClip SoundSelectCharacter;

        /// <summary>
        /// SelectableCharacterTooltip is also prefixed to the single-action text when the target is
        /// selectable.
        /// </summary>
        [Header("Tooltips")]
        public LocalizedString SelectableCharacterTooltip;
        /// <summary>
        /// Shown when the hovered object offers several interactions or forces the menu.
        /// </summary>
        public LocalizedString MultipleActionsTooltip;
        /// <summary>
        /// Formatted with the localized name of the one interaction that would run.
        /// </summary>
        public LocalizedString SingleActionTooltip;
        /// <summary>
        /// Used only when characters are selected, the provider has interactions, and no greyed-out
        /// reason is available.
        /// </summary>
        public LocalizedString NoActionsAvailable;
        /// <summary>
        /// Shown on any hovered object that offers nothing while no character is selected.
        /// </summary>
        public LocalizedString NoCharacterSelected;
        /// <summary>
        /// Formatted with the localized relationship name between the selected character and the
        /// hovered character.
        /// </summary>
        public LocalizedString StringRelationshipStatus;

        private InteractionMenuWidget2 mInteractionMenu;

        private MultiSelectRectangleDrawer mSelectionDrawer;

        /// <summary>
        /// Rebuilt on every hover by OnMouseOver. OnMouseExit clears only
        /// mCurrentMouseOverGameObject, and that null check in OnInteractClickDetected is what
        /// stops a click from acting on an old list.
        /// </summary>
        private List<InteractionDefData> mDisplayedInteractionData;

        /// <summary>
        /// Set at the start of OnMouseOver and nulled by OnMouseExit, which OnUpdate also calls
        /// whenever OnMouseOver returns false, so it is non-null only while hovering something
        /// actionable or selectable.
        /// </summary>
        private GameObject mCurrentMouseOverGameObject;

        /// <summary>
        /// Provider-resolved object the tooltip currently describes; compared in
        /// AddOrUpdateTooltipForObject to keep the tooltip steady, and nulled when the ray misses
        /// or the pointer is over UI.
        /// </summary>
        private GameObject mCurrentTooltipObject;

        /// <summary>
        /// World-space hit point of the latest ray hit, passed to the debug interaction query on a
        /// cheat interact click.
        /// </summary>
        private Vector3 mCurrentHitPoint;

        /// <summary>
        /// Fraction of canvas height; with a 1080-pixel-tall canvas and 0.1 the stay-put radius
        /// becomes 108 pixels.
        /// </summary>
        public float MouseTooFarFromTooltipCanvasPercent = 0.1f;

        /// <summary>
        /// Default only; OnInitialize replaces it with canvas height times
        /// MouseTooFarFromTooltipCanvasPercent.
        /// </summary>
        private float mMouseTooFarFromTooltipPixels = 20;

        /// <summary>
        /// Screen position where the select button went down; one corner of the drag rectangle.
        /// </summary>
        private Vector3 mLeftMouseDownInputPos = Vector3.zero;
        /// <summary>
        /// -1 means no drag is tracked, 0 is set on the press frame and it grows by one per held
        /// frame. Drawing starts once it exceeds 1: press sets 0, the next two frames raise it to 1
        /// and 2, and the frame after that draws.
        /// </summary>
        private int mDraggedFrames = -1;

        /// <summary>
        /// Seconds allowed between two re-clicks on an already selected character for the pet
        /// reaction to be considered.
        /// </summary>
        public float MaxTimeBetweenLeftClickForPet = 5f;
        /// <summary>
        /// Compared against Random.value in the range 0 to 1, so 0.5 gives an even chance.
        /// </summary>
        public float ChanceBePet01 = 0.5f;
        /// <summary>
        /// Time.time of the last re-click on a selected character; updated only by
        /// OnReSelectCharacter, not by every left click.
        /// </summary>
        private float mLeftDownHitTime = 0;

        // Tab Key Select Character
        private List<long> mPlayableCharacterIds = new();
        /// <summary>
        /// Position in mPlayableCharacterIds of the current Tab selection; -1 when the selected
        /// object is not in the list.
        /// </summary>
        private int mCurrentTabSelectIndex = -1;

        public override StateType StateType => StateType.IN_WORLD;

        /// <summary>
        /// Creates the menu and rectangle drawer and hides both, then converts the tooltip distance
        /// fraction into pixels from the canvas height.
        /// </summary>
        public override void OnInitialize()
        {
            mInteractionMenu = Instantiate(InteractionMenuPrefab, Services.UI.DialogContainer);
            mInteractionMenu.Hide();

            mSelectionDrawer = Instantiate(SelectionRectanglePrefab, Services.UI.HeadlinesParent);
            mSelectionDrawer.ResetAndHide();

            mMouseTooFarFromTooltipPixels = Services.UI.CanvasSize.y * MouseTooFarFromTooltipCanvasPercent;
            Debug.Log("mMouseTooFarFromTooltipPixels =" + mMouseTooFarFromTooltipPixels);
        }

        /// <summary>
        /// Hides the menu and drawer first so nothing left over from a previous visit shows, then
        /// registers this object's listeners.
        /// </summary>
        protected override void OnEnter()
        {
            mInteractionMenu.Hide();
            mSelectionDrawer.ResetAndHide();
            Services.EventsManager.AddListener(GlobalEventType.kRelationshipTypeChanged, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kCharacterSelectChanged, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterAdded, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterRemoved, gameObject);
            // Called directly with null data so the Tab list and index are built right away
            // instead of waiting for the next add or remove event.
            OnEvent(GlobalEventType.kPlayerControllableCharacterAdded, null);

            // Turn on the UI elements with visual distance 
            foreach (GameObject element in InWorldOnlyUIElements)
            {
                // Null entries are logged and skipped so one missing reference does not stop the
                // rest from activating.
                if (element != null)
                {
                    element.SetActive(true);
                }
                else
                {
                    Debug.Log("null object in InWorldStateRTSControls' InWorldOnlyUIElements array");
                }
            }
        }

        /// <summary>
        /// Removes the same four listeners registered in OnEnter, addressed by this object's
        /// instance id.
        /// </summary>
        protected override void OnExit()
        {
            Services.EventsManager.RemoveListener(GlobalEventType.kRelationshipTypeChanged, gameObject.GetInstanceID());
            Services.EventsManager.RemoveListener(GlobalEventType.kCharacterSelectChanged, gameObject.GetInstanceID());
            Services.EventsManager.RemoveListener(GlobalEventType.kPlayerControllableCharacterAdded, gameObject.GetInstanceID());
            Services.EventsManager.RemoveListener(GlobalEventType.kPlayerControllableCharacterRemoved, gameObject.GetInstanceID());

            mInteractionMenu.Hide();
            mSelectionDrawer.ResetAndHide();

            // Turn off the UI elements with visual distance 
            foreach (GameObject element in InWorldOnlyUIElements)
            {
                // Null entries are skipped silently on exit; they were already logged on enter.
                if (element != null)
                {
                    element.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Every interact click first closes any open menu, so a second click on the same spot
        /// closes and reopens rather than stacking.
        /// </summary>
        protected override void OnInteractClickDetected()
        {
            mInteractionMenu.Hide();

            // No action without a hover from a previous update or a built list.
            if (mCurrentMouseOverGameObject == null || mDisplayedInteractionData == null) return;

            // With Control held and cheats enabled, the debug list replaces the normal one; if
            // that list is empty the method ends with no menu and no sound.
            if (mCurrentEvent.control && GlobalGameData.Options.CheatsEnabled)
            {
                List<InteractionDefData> debugAssetsDefaultsLast =
                    new List<InteractionDefData>(
                        GetPassingDebugInteractions(mCurrentMouseOverGameObject, mCurrentHitPoint));
                if (debugAssetsDefaultsLast.Count > 0)
                {
                    mInteractionMenu.ShowInteractions(debugAssetsDefaultsLast, Input.mousePosition);
                    InWorldObjectTooltip.StopHover();
                    Services.HighlightService.AnimateOutline();
                    return;
                }
            }
            else
            {
                // hadValidData means at least one entry exists; hadValidInteractions means at
                // least one entry's TestResult converts to true.
                bool hadValidData = (mDisplayedInteractionData.Count > 0);

                bool hadValidInteractions = false;
                foreach (InteractionDefData data in mDisplayedInteractionData)
                {
                    if (data.TestResult)
                    {
                        // Not the most accurate - this could be a passing TEST that's greyed out, but not passing.
                        hadValidInteractions = true;
                    }
                }

                if (hadValidData)
                {
                    // If there's only one interaction, run it immediately
                    bool showMenu = (mDisplayedInteractionData.Count == 1);
                    // The provider is looked up from the first entry's target;
                    // ForceShowInteractionMenu makes even a single entry open the menu.
                    InteractionProviderComponent interactionProvider = Assets.Scripts.Components.InteractionProviderComponent.GetInteractionProvider(mDisplayedInteractionData[0].Data.Target);
                    if (interactionProvider != null && interactionProvider.ForceShowInteractionMenu)
                        showMenu = false;

                    if (showMenu)
                    {
                        if (hadValidInteractions)
                        {
                            // Only the first entry is queued; the flag passed is true unless Shift
                            // is held.
                            mDisplayedInteractionData[0].QueueInteractionOnData(!mCurrentEvent.shift);
                            GlobalGameData.Instance.PlayUISound(SoundInteractionSuccess);
                        }
                        else
                        {
                            GlobalGameData.Instance.PlayUISound(SoundNoInteractionsAvailable);
                        }
                    }
                    else
                    {
                        // Otherwise, show the interaction menu
                        mInteractionMenu.ShowInteractions(mDisplayedInteractionData, Input.mousePosition);
                        InWorldObjectTooltip.StopHover();
                    }
                    Services.HighlightService.AnimateOutline();
                    return;
                }

                // Reached when nothing is listed; the failure sound plays only if some character
                // is selected, so clicks with no selection stay silent.
                if (Services.CharacterManager.HasAnyCharacterSelected())
                {
                    GlobalGameData.Instance.PlayUISound(SoundNoInteractionsAvailable);
                }
            }
        }

        /// <summary>
        /// On Mac, Command plus the select click is sent through interact handling; on other
        /// platforms this override does nothing.
        /// </summary>
        protected override void OnSelectClickDetected()
        {
            // Command Select... on mac that's Control Left Click on PC.
            if (Utils.BuildInfo.IsMac)
            {
                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                {
                    OnInteractClickDetected();
                }
            }
        }

        /// <summary>
        /// Builds a fresh interaction list for the character instead of using the hover cache,
        /// shows it at menuLocation with the character's portrait and full name as header, and
        /// hides the hover tooltip.
        /// </summary>
        public void ShowCharacterInteractionMenu(CharacterInstanceComponent character, Vector3 hitPoint, Vector3 menuLocation)
        {
            List<InteractionDefData> interactionList = new List<InteractionDefData>(
                GetDisplayedInteractions(character.gameObject, hitPoint));

            mInteractionMenu.ShowInteractions(interactionList, menuLocation);

            Sprite thumbnail = character.Description.GetThumbnail(ThumbnailService.ThumbnailType.Portrait);
            mInteractionMenu.ShowInteractionTarget(thumbnail, character.Description.FullName);

            InWorldObjectTooltip.StopHover();
        }

        /// <summary>
        /// Shows the caller's list as given, without a target header and without stopping the
        /// tooltip.
        /// </summary>
        public void ShowInventoryInteractionMenu(List<InteractionDefData> inventoryInteractions, Vector3 menuLocation)
        {
            mInteractionMenu.ShowInteractions(inventoryInteractions, menuLocation);
        }

        /// <summary>
        /// Lists debug interactions for the hovered object: a provider's own debug list, the
        /// terrain's list for routable tags, or nothing for anything else.
        /// </summary>
        private static IEnumerable<InteractionDefData> GetPassingDebugInteractions(GameObject originalHitObject, Vector3 hitPoint)
        {
            Dictionary<InteractionAssetDefinition, InteractionDefData> options = new Dictionary<InteractionAssetDefinition, InteractionDefData>();

            GameObject target = originalHitObject;
            InteractionProviderComponent provider = InteractionProviderComponent.GetInteractionProvider(originalHitObject);
            if (provider != null)
                target = provider.gameObject;

            // With nothing selected, the target itself is used as the actor so debug interactions
            // can still be tested.
            GameObject characterInProgress = Services.UI.GetSelectedObject();
            if (characterInProgress == null)
                characterInProgress = target;

            if (provider != null)
            {
                InteractionData data = new InteractionData(characterInProgress, target, Interaction.InteractionPriority.USER_DIRECTED, hitPoint);
                IEnumerable<InteractionAssetDefinition> debugOptions = provider.GetPassingDebugInteractions(data);
                foreach (InteractionAssetDefinition def in debugOptions)
                {
                    // Duplicate definitions from the provider are logged and the first is kept.
                    if (options.ContainsKey(def))
                        Debug.Log("Trying to add " + def + " but it's already in the list");
                    else
                        options.Add(def, new InteractionDefData(def, data));
                }
            }
            else if (Utils.Tags.IsRoutableTag(target.tag))
            {
                // Routable hits are tested against the terrain component, not the hit object.
                TerrainComponent terrain = Services.Terrain.TerrainComp;
                InteractionData data = new InteractionData(characterInProgress, terrain.gameObject, Interaction.InteractionPriority.USER_DIRECTED, hitPoint);
                IEnumerable<InteractionAssetDefinition> debugOptions = terrain.GetPassingDebugInteractions(data);
                foreach (InteractionAssetDefinition def in debugOptions)
                {
                    options.Add(def, new InteractionDefData(def, data));
                }
            }

            // Callers copy these values into a new List before showing them.
            return options.Values;
        }

        /// <summary>
        /// Builds the hover list keyed by definition so each definition appears at most once. A
        /// lock returns an empty list; with characters selected it tests provider interactions or
        /// the go-here interaction per queued character; with none selected only actorless
        /// interactions are offered.
        /// </summary>
        private static IEnumerable<InteractionDefData> GetDisplayedInteractions(GameObject target, Vector3 hitPoint)
        {
            Dictionary<InteractionAssetDefinition, InteractionDefData> interactionMap = new Dictionary<InteractionAssetDefinition, InteractionDefData>();

            if (Services.UI.IsUserInteractionLocked)
                return interactionMap.Values;

            InteractionProviderComponent provider = InteractionProviderComponent.GetInteractionProvider(target);
            if (Services.CharacterManager.HasAnyCharacterSelected())
            {
                if (provider != null)
                {
                    target = provider.gameObject;

                    // iterate through the current character in process and then any characters in the queue
                    foreach (GameObject charInProcess in Services.CharacterManager.GetInteractionQueueCharacters())
                    {
                        // Stubborn characters add no entries, so a selection made only of stubborn
                        // characters yields an empty list for provider objects.
                        if (!TraitComponent.HasTrait(charInProcess, Trait.TraitType.Stubborn))
                        {
                            InteractionData data = new InteractionData(charInProcess, target, Interaction.InteractionPriority.USER_DIRECTED, hitPoint);
                            IEnumerable<InteractionAssetDefinition> validOptions = provider.GetAvailableInteractions(data);
                            if (validOptions != null)
                            {
                                foreach (InteractionAssetDefinition def in validOptions)
                                {
                                    InteractionTestResult defResult = def.ComprehensiveTest(data);
                                    // Entries that fail are still kept if they carry a greyed-out
                                    // tooltip, so the player can see why they are unavailable.
                                    if (defResult.Passed || defResult.HasGreyedOutTooltip)
                                    {
                                        // Always show, so long as it has a greyed out tooltip, or is successful
                                        InteractionDefData existingData;
                                        // A definition already offered by an earlier character
                                        // keeps that character's data as its main data; later
                                        // characters go into AdditionalData.
                                        if (interactionMap.TryGetValue(def, out existingData))
                                        {
                                            if (existingData.AdditionalData == null)
                                                existingData.AdditionalData = new List<InteractionData>();
                                            existingData.AdditionalData.Add(data);
                                            // The stored result is upgraded to a passing one: if
                                            // character A fails and B passes, the entry keeps A's
                                            // data, holds B's in AdditionalData, and carries B's
                                            // passing result.
                                            if ((existingData.TestResult != null) && !existingData.TestResult.Passed && defResult.Passed)
                                            {
                                                // If this new data passes, and the existing doesn't, replace it.
                                                existingData.TestResult = defResult;
                                            }
                                        }
                                        else
                                        {
                                            existingData = new InteractionDefData(def, data);
                                            existingData.TestResult = defResult;
                                            interactionMap.Add(def, existingData);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (Utils.Tags.IsRoutableTag(target.tag))
                {
                    // Routable ground offers only the tuned go-here interaction, tested for each
                    // queued character and merged the same way, without setting TestResult.
                    foreach (GameObject character in Services.CharacterManager.GetInteractionQueueCharacters())
                    {
                        InteractionData data = new InteractionData(character, Services.Terrain.TerrainObject, Interaction.InteractionPriority.USER_DIRECTED, hitPoint);
                        InteractionAssetDefinition goHere = GlobalGameData.Tuning.GoHere2;
                        if (goHere.ComprehensiveTest(data))
                        {
                            InteractionDefData existingData;
                            if (interactionMap.TryGetValue(goHere, out existingData))
                            {
                                if (existingData.AdditionalData == null)
                                    existingData.AdditionalData = new List<InteractionData>();
                                existingData.AdditionalData.Add(data);
                            }
                            else
                            {
                                interactionMap.Add(goHere, new InteractionDefData(goHere, data));
                            }
                        }
                    }
                }
            }
            else
            {
                if (provider != null)
                {
                    // No actor is given, so only definitions that implement IActorlessInteraction
                    // and pass ActorlessTest are listed.
                    InteractionData data = new InteractionData(null, target, Interaction.InteractionPriority.USER_DIRECTED, hitPoint);
                    IEnumerable<InteractionAssetDefinition> validOptions = provider.GetAvailableInteractions(data);

                    if (validOptions != null)
                    {
                        foreach (InteractionAssetDefinition def in validOptions)
                        {
                            if ((def is IActorlessInteraction) && (def as IActorlessInteraction).ActorlessTest(target, hitPoint) && !interactionMap.ContainsKey(def))
                                interactionMap.Add(def, new InteractionDefData(def, data));
                        }
                    }
                }
            }

            return interactionMap.Values;
        }

        private enum SelectableObjectType
        {
            None,
            Character,
            AbilitiesObject,
        }

        /// <summary>
        /// Returns Character for player-controllable characters, AbilitiesObject for player-faction
        /// objects that have at least one ability, and None otherwise, including objects whose id
        /// is 0.
        /// </summary>
        private SelectableObjectType GetSelectableType(GameObject obj)
        {
            long id = Utils.GetObjectIdNoAdd(obj);
            if (id != 0)
            {
                if (Services.CharacterManager.IsPlayerControllableCharacter(id))
                {
                    return SelectableObjectType.Character;
                }
                else if (Services.Factions.GetFaction(id) == Services.Factions.PlayerFactionType)
                {
                    AbilitiesComponent abilities = obj.GetComponent<AbilitiesComponent>();
                    if (abilities != null && abilities.HasAnyAbilities())
                        return SelectableObjectType.AbilitiesObject;
                }
            }

            return SelectableObjectType.None;
        }

        /// <summary>
        /// Updates highlight, cursor and tooltip for the hovered object and returns true when it is
        /// selectable or has at least one valid interaction; on false the caller runs OnMouseExit,
        /// which resets the cursor and outline and clears the hover object.
        /// </summary>
        private bool OnMouseOver(GameObject originalHitObject, Vector3 hitPoint)
        {
            mCurrentMouseOverGameObject = originalHitObject;

            GameObject target = originalHitObject;
            Assets.Scripts.Components.InteractionProviderComponent provider = Assets.Scripts.Components.InteractionProviderComponent.GetInteractionProvider(originalHitObject);
            if (provider != null)
                target = provider.gameObject;

            mDisplayedInteractionData = new List<InteractionDefData>(GetDisplayedInteractions(target, hitPoint));
            // Can show a menu
            bool hasAvailable = mDisplayedInteractionData.Count > 0;

            bool hasValid = false;
            foreach (InteractionDefData data in mDisplayedInteractionData)
            {
                if (data.TestResult)
                {
                    // Not the most accurate - this could be a passing TEST that's greyed out, but not passing.
                    hasValid = true;
                }
            }

            // Can do something
            SelectableObjectType selectableType = GetSelectableType(target);
            bool isSelectable = selectableType != SelectableObjectType.None;
            if (isSelectable || hasValid)
            {
                // Routable ground is never outlined; other actionable targets are.
                if (Utils.Tags.IsRoutableTag(target.tag))
                {
                    Services.HighlightService.RemoveHighlight();
                }
                else
                {
                    Services.HighlightService.SetHighlighted(target);
                }
                // If there's only one interaction type, show its greyed out tooltip
                bool showMenu = (mDisplayedInteractionData.Count == 1);

                if (provider != null && provider.ForceShowInteractionMenu)
                    showMenu = false;

                // Only a single valid entry without a forced menu gets its own cursor and named
                // tooltip.
                if (showMenu && hasValid)
                {
                    // There is something to do
                    InteractionDefData firstInteraction = mDisplayedInteractionData[0];
                    // The definition may supply a cursor for this data; the generic interactable
                    // cursor is the fallback.
                    Texture2D cursor = firstInteraction.Def.GetCursor(firstInteraction.Data);
                    if (cursor == null)
                        cursor = MouseCursorInteractable;
                    Cursor.SetCursor(cursor, Vector2.zero, CursorMode.Auto);

                    string tooltip = Localization.LocalizeString(SingleActionTooltip, firstInteraction.Def.GetLocalizedName(firstInteraction.Data));
                    // Selectable targets get the select hint on the first line, then the action,
                    // then a relationship line when the target is a character other than the
                    // selected object.
                    if (isSelectable)
                    {
                        tooltip = Localization.LocalizeString(SelectableCharacterTooltip) + "\n" + tooltip;

                        GameObject characterInProcess = Services.UI.GetSelectedObject();
                        if (characterInProcess != target && selectableType == SelectableObjectType.Character)
                        {
                            RelationshipTuning.RelationshipTypeData relationshipType = RelationshipComponent.GetRelationshipTuning(characterInProcess, target);
                            if (relationshipType != null)
                            {
                                tooltip += "\n" + Localization.LocalizeString(StringRelationshipStatus, Localization.LocalizeString(relationshipType.Name));
                                // Appends an inline sprite tag naming the relationship's emote
                                // after the status text.
                                tooltip += "  <sprite name=\"" + relationshipType.Emote + "\">";
                            }
                        }
                    }

                    AddOrUpdateTooltipForObject(originalHitObject, tooltip);
                }
                else
                {
                    // Covers several entries, a forced menu, or a selectable object with no valid
                    // entry; the cursor and tooltip only distinguish valid from selectable-only.
                    Cursor.SetCursor(hasValid ? MouseCursorInteractable : MouseCursorSelectable, Vector2.zero, CursorMode.Auto);

                    string tooltip = hasValid
                        ? Localization.LocalizeString(MultipleActionsTooltip)
                        : Localization.LocalizeString(SelectableCharacterTooltip);

                    if (selectableType == SelectableObjectType.Character)
                    {
                        GameObject characterInProcess = Services.UI.GetSelectedObject();
                        // The relationship line is skipped when nothing is selected or the hovered
                        // character is the selected one.
                        if (characterInProcess != null && characterInProcess != target)
                        {
                            RelationshipTuning.RelationshipTypeData relationshipType = RelationshipComponent.GetRelationshipTuning(characterInProcess, target);
                            if (relationshipType != null)
                            {
                                tooltip += "\n" + Localization.LocalizeString(StringRelationshipStatus, Localization.LocalizeString(relationshipType.Name));
                                tooltip += "  <sprite name=\"" + relationshipType.Emote + "\">";
                            }
                        }
                    }

                    AddOrUpdateTooltipForObject(originalHitObject, tooltip);
                }
                return true;
            }
            else
            {
                // In this branch hasValid is always false and the target is not selectable, so the
                // tooltip only explains why nothing can be done.
                if (Services.CharacterManager.HasAnyCharacterSelected())
                {
                    // Characters are selected, but this is something that you can do nothing with 
                    string tooltip = null;

                    // The greyed-out reason is taken from the first entry only, even if later
                    // entries carry other reasons.
                    if (hasAvailable && !hasValid)
                    {
                        // Probably due to distance or distraction. These tooltips make it confusing as to what you actually can do
                        // So, trying allowing GREYED OUT interactions as long as you can see them...
                        tooltip = mDisplayedInteractionData[0].TestResult.GetGreyedOutTooltip();
                    }
                    if (tooltip == null)
                    {
                        // Without a greyed-out reason, a provider that has interactions gets the
                        // generic no-actions text and anything else shows its plain description.
                        if (provider != null && provider.HasAnyInteractions)
                        {
                            // There are interactions, but none available right now
                            tooltip = Localization.LocalizeString(NoActionsAvailable);
                        }
                        else
                        {
                            // There are no interactions, so just show the object
                            tooltip = Localization.GetDescription(target);
                        }
                    }

                    AddOrUpdateTooltipForObject(originalHitObject, tooltip);
                }
                else
                {
                    // No characters are selected
                    AddOrUpdateTooltipForObject(originalHitObject, Localization.LocalizeString(NoCharacterSelected));
                }
                // Returning false makes OnUpdate call OnMouseExit, so an interact click on this
                // object does nothing.
                return false;
            }
        }

        /// <summary>
        /// Points the shared tooltip at the provider-resolved target. If it already shows that
        /// target and the mouse is within mMouseTooFarFromTooltipPixels of the tooltip, the text is
        /// left untouched so moving onto the tooltip does not reset it; e.g. at 108 pixels, 50 away
        /// keeps it and 200 away rewrites it.
        /// </summary>
        private void AddOrUpdateTooltipForObject(GameObject originalHitObject, string tooltip)
        {
            GameObject target = originalHitObject;
            InteractionProviderComponent provider = InteractionProviderComponent.GetInteractionProvider(originalHitObject);
            if (provider != null)
                target = provider.gameObject;

            // Update the in world tooltip
            TooltipTrigger trigger = InWorldObjectTooltip;
            // This keeps the tooltip stable if you're actually mousing over it.
            if (mCurrentTooltipObject == target)
            {
                Vector3 mousePos = Input.mousePosition;

                Vector3 tooltipPos = trigger.Tooltip.RectTransform.position;
                float dist = Vector3.Distance(mousePos, tooltipPos);
                Services.UI.SetDebugText(UIService.DebuggerMessageType.TOOLTIP, "mouse pos: " + mousePos + "\ntooltipPos: " + tooltipPos + "\n distance: " + dist, true);
                if (dist < mMouseTooFarFromTooltipPixels)
                {
                    return;
                }
            }

            mCurrentTooltipObject = target;

            // The shared terrain object gets no tooltip; any showing one is stopped.
            if (target == Services.Terrain.TerrainObject)
            {
                // This is a routing thing, we don't show the tooltip.
                trigger.StopHover();
            }
            else
            {
                // Title comes from the object's name; the body is the text built by OnMouseOver.
                trigger.SetText("TitleText", Localization.GetName(target, true));
                trigger.SetText("BodyText", tooltip);
                trigger.StartHover();
            }
        }

        /// <summary>
        /// Clears the hover object, outline and custom cursor; the tooltip and cached interaction
        /// list are left to the caller.
        /// </summary>
        public void OnMouseExit()
        {
            mCurrentMouseOverGameObject = null;
            Services.HighlightService.RemoveHighlight();
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        /// <summary>
        /// Drag bookkeeping runs before the raycast and UI checks, so the rectangle keeps updating
        /// when the cursor is over UI or empty space, where the later code returns early.
        /// </summary>
        public override void OnUpdate()
        {
            Camera camera = Services.UI.MainCamera;

            Vector3 screenPt = Input.mousePosition;
            bool downLeftClick = Input.GetMouseButtonDown(GlobalGameData.Options.MouseButtonSelect);
            bool upLeftClick = Input.GetMouseButtonUp(GlobalGameData.Options.MouseButtonSelect);
            bool shiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            bool isDown = Input.GetMouseButton(GlobalGameData.Options.MouseButtonSelect);

            // Draw in rectangle selection
            if (mDraggedFrames > 1)
            {
                // Draws using the origin from a previous frame; on the release frame it also
                // performs the selection and resets the drag.
                TryDrawInScreenRectangleSelection(screenPt, upLeftClick, shiftHeld);
            }
            // Update the in rectangle select before UI events to keep it drawing when off UI
            if (downLeftClick)
            {
                // Each press starts a new drag from this point, replacing any earlier origin.
                mLeftMouseDownInputPos = screenPt;
                mDraggedFrames = 0;
            }
            else if (mDraggedFrames >= 0 && !upLeftClick)
            {
                mDraggedFrames++;
            }

            // If mouse is up, make sure the rectangle is not drawing still
            if (!downLeftClick && !upLeftClick && !isDown)
            {
                // Runs on frames with no press, release or hold, so a release missed while another
                // path returned early cannot leave the rectangle showing.
                EndDragRectangleImmediately();
            }

            bool downInteractClick = Input.GetMouseButtonDown(GlobalGameData.Options.MouseButtonInteract);
            bool upInteractClick = Input.GetMouseButtonUp(GlobalGameData.Options.MouseButtonInteract);

            // Ray
            RaycastHit hitInfo;
            // A miss clears the tooltip and hover, and a release over UI closes a menu that has
            // been open longer than 0.25 seconds, so the click that opened it does not close it.
            if (!Physics.Raycast(camera.ScreenPointToRay(screenPt), out hitInfo, RaycastDistance, Utils.LayersMasks.InteractableMask))
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.MOUSE_OVER_OBJECT, "Mouse Raycast hit NOTHING");
                if (mCurrentTooltipObject != null)
                {
                    InWorldObjectTooltip.StopHover();
                    mCurrentTooltipObject = null;
                }
                OnMouseExit();
                // Close the interaction menu if if ShowInteractionMenu was more than .25 seconds ago and you mouse click
                bool isPointerOverUi = EventSystem.current.IsPointerOverGameObject();
                if (isPointerOverUi && (upLeftClick || upInteractClick) && mInteractionMenu != null && mInteractionMenu.IsShowing && mInteractionMenu.ShownTime > 0.25f)
                {
                    mInteractionMenu.Hide();
                }
                return;
            }

            // Control together with Shift lets a left click set the UI selection on any object,
            // selectable or not.
            bool useMultiSelectOnClickKey = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

            // mac has Control Left click as Right Click... so to do these selections... you have to use Cmd Click
            if (Utils.BuildInfo.IsMac)
            {
                // Mac treats Control-click as right click, so Command plus the select button also
                // counts as an interact press and release.
                bool macCommandKey = Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand); 
                // Command Select... on mac that's Control Left Click on PC.
                downInteractClick = downInteractClick || Input.GetMouseButtonDown(GlobalGameData.Options.MouseButtonSelect) && macCommandKey;
                upInteractClick = upInteractClick || Input.GetMouseButtonUp(GlobalGameData.Options.MouseButtonSelect) && macCommandKey;
            }


            // Make sure we aren't blocked by UI and shit
            if (EventSystem.current.IsPointerOverGameObject())
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.MOUSE_OVER_OBJECT, "Mouse Raycast hit Ui Element " + EventSystem.current.currentSelectedGameObject);
                if (mCurrentTooltipObject != null)
                {
                    InWorldObjectTooltip.StopHover();
                    mCurrentTooltipObject = null;
                }
                OnMouseExit();

                // Close the interaction menu if if ShowInteractionMenu was more than .25 seconds ago and you mouse click
                if ((upLeftClick || upInteractClick) && mInteractionMenu != null && mInteractionMenu.IsShowing && mInteractionMenu.ShownTime > 0.25f)
                {
                    mInteractionMenu.Hide();
                }
                return;
            }
            Services.UI.SetDebugText(UIService.DebuggerMessageType.MOUSE_OVER_OBJECT, "Mouse Raycast hit " + hitInfo.collider);

            // And we don't do shit when blacked out by Fog of War
            string hitTag = hitInfo.collider.tag;
            bool isRoutable = Utils.Tags.IsRoutableTag(hitTag);
            bool isBuilding = "Building".Equals(hitTag);
            // Objects hidden in full fog are ignored, but routable ground and buildings remain
            // hoverable.
            if (Services.FogOfWar.IsInCompleteFog(hitInfo.point) && !isRoutable && !isBuilding)
            {
                OnMouseExit();
                return;
            }

            // Hits tagged Terrain map to the shared terrain object, which the tooltip and
            // interaction code compare against.
            GameObject target = "Terrain".Equals(hitTag) ? Services.Terrain.TerrainObject : hitInfo.collider.gameObject;

            mCurrentHitPoint = hitInfo.point;
            System.Text.StringBuilder debugStr = new System.Text.StringBuilder();
            debugStr.AppendLine("Object Name: " + target.name);
            debugStr.AppendLine("Hit Tag: " + hitTag);

            // Hover runs before the lock checks, so cursor and tooltips still update when clicks
            // are locked.
            if (!OnMouseOver(target, hitInfo.point))
            {
                OnMouseExit();
            }

            if (Services.UI.UserInteractionState == UIService.UserInteractionStateType.LockAll)
            {
                return;
            }

            // In selection-only mode a left click can select exactly one player character,
            // replacing the current selection; Shift and double-click have no effect.
            if (Services.UI.UserInteractionState == UIService.UserInteractionStateType.AllowSelectionsOnly)
            {
                if (downLeftClick)
                {
                    long hitObjId = target != null ? Utils.GetObjectId(target) : 0;
                    if (Services.CharacterManager.IsPlayerControllableCharacter(hitObjId))
                    {
                        // Select the object on left click
                        Services.CharacterManager.ClearSelectedList();

                        if (Services.CharacterManager.AddToSelectedList(hitObjId))
                        {
                            GlobalGameData.Instance.PlayUISound(SoundSelectCharacter);
                        }
                    }
                }
                return;
            }

            if (downLeftClick)
            {
                // Any left click in the world closes the interaction menu.
                mInteractionMenu.Hide();
                GameObject providerTarget = target;
                var provider = InteractionProviderComponent.GetInteractionProvider(target);
                if (provider != null)
                    providerTarget = provider.gameObject;

                // Use Map on None Selectable Objects
                if (shiftHeld && useMultiSelectOnClickKey)
                {
                    Services.UI.SetSelectedObject(Utils.GetObjectId(providerTarget));
                }

                var selectableType = providerTarget != null ? GetSelectableType(providerTarget) : SelectableObjectType.None;
                if (selectableType != SelectableObjectType.None)
                {
                    long objId = providerTarget != null ? Utils.GetObjectIdNoAdd(providerTarget) : 0;
                    var isCharacter = selectableType == SelectableObjectType.Character;
                    // Checked before the selection is cleared, so clicking an already selected
                    // character without Shift counts as a re-click for the pet reaction.
                    var isAlreadySelected = selectableType == SelectableObjectType.Character ? Services.CharacterManager.IsSelected(objId) : false;

                    // If you're not masking out with the shift key, clear
                    EndDragRectangleImmediately();
                    if (!shiftHeld)
                    {
                        Services.CharacterManager.ClearSelectedList();

                        if (isAlreadySelected)
                        {
                            OnReSelectCharacter(providerTarget);
                        }

                    }

                    // Characters join the CharacterManager selection list, while abilities objects
                    // become the UI's single selected object.
                    bool selected = isCharacter
                        ? Services.CharacterManager.AddToSelectedList(objId)
                        : Services.UI.SetSelectedObject(objId);
                    if (selected)
                    {
                        GlobalGameData.Instance.PlayUISound(SoundSelectCharacter);
                    }

                    // Double-Click to select all characters within view 
                    // with the same profession
                    if (selected && Services.UI.IsDoubleClicking() && Services.CharacterManager.IsPlayerControllableCharacter(objId))
                    {
                        // Consume the double-click
                        Services.UI.ConsumeDoubleClick();

                        // Track character profession
                        ProfessionType myProfession = Services.CharacterManager.GetCharacter(objId).GetComponent<CharacterInstanceComponent>().Profession.CurrentProfessionType;

                        // Get current view frustrum
                        Plane[] viewPlanes = GeometryUtility.CalculateFrustumPlanes(camera);

                        // Select all characters with the same profession within view
                        foreach(var id in Services.CharacterManager.GetPlayerControllableCharacterIds())
                        {
                            if (id != objId)
                            {
                                GameObject character = Services.CharacterManager.GetCharacter(id);
                                Collider charBounds = character.GetComponent<Collider>();

                                // Filter on view distance and profession
                                if (GeometryUtility.TestPlanesAABB(viewPlanes, charBounds.bounds) &&
                                    character.GetComponent<CharacterInstanceComponent>().Profession.CurrentProfessionType == myProfession)
                                {
                                    Services.CharacterManager.AddToSelectedList(id);
                                }
                            }
                        }
                    }
                }
            }
            else if (mDraggedFrames > 1)
            {
                TryDrawInScreenRectangleSelection(screenPt, upLeftClick, shiftHeld);
            }
        }

        /// <summary>
        /// Resets the counter to -1, clears the origin and hides the drawer; safe to call every
        /// frame with no drag.
        /// </summary>
        private void EndDragRectangleImmediately()
        {
            mDraggedFrames = -1;
            mLeftMouseDownInputPos = Vector3.zero;
            mSelectionDrawer.ResetAndHide();
        }

        /// <summary>
        /// Redraws the rectangle between the press point and the mouse, and on release selects
        /// every player character whose screen position lies inside it.
        /// </summary>
        private void TryDrawInScreenRectangleSelection(Vector3 mousePt, bool leftButtonUp, bool shiftHeld)
        {
            // Draw multi unit rectangle selection
            mSelectionDrawer.DrawRectangleInScreenSpace(mLeftMouseDownInputPos, mousePt);

            if (leftButtonUp)
            {
                // On upClick, perform selection of character units
                var rectangleDiff = mousePt - mLeftMouseDownInputPos;
                // Normalised from the two corners: a press at (300,200) released at (100,250)
                // gives x=100, y=200, width 200, height 50.
                Rect rectFinal = new Rect(
                    mLeftMouseDownInputPos.x < mousePt.x ? mLeftMouseDownInputPos.x : mousePt.x,
                    mLeftMouseDownInputPos.y < mousePt.y ? mLeftMouseDownInputPos.y : mousePt.y,
                    Mathf.Abs(rectangleDiff.x),
                    Mathf.Abs(rectangleDiff.y)
                );

                bool resetList = false;
                // The squared size must exceed 1, so a 1-by-0 drag counts as a click and selects
                // nothing, while 200 by 50 gives 42500 and proceeds.
                if (rectFinal.size.sqrMagnitude > 1)
                {
                    // Check all characters, if they are in the rectangle, do the selection
                    foreach (var chrObjectId in Services.CharacterManager.GetPlayerControllableCharacterIds())
                    {
                        var chr = Services.ObjectManager.GetObject(chrObjectId);
                        if (chr != null)
                        {
                            Vector3 objScreenPt = Camera.main.WorldToScreenPoint(chr.transform.position);
                            if (rectFinal.Contains(objScreenPt))
                            {
                                // The old selection is cleared and the sound plays only on the
                                // first character found inside, so an empty rectangle leaves the
                                // selection unchanged and Shift adds to it.
                                if (!resetList && !shiftHeld)
                                {
                                    resetList = true;
                                    Services.CharacterManager.ClearSelectedList();
                                    GlobalGameData.Instance.PlayUISound(SoundSelectCharacter);
                                }
                                Services.CharacterManager.AddToSelectedList(chrObjectId);
                            }
                        }
                    }
                }

                // Clear the rect state completely.
                EndDragRectangleImmediately();
            }
        }

        /// <summary>
        /// Compares the time since the previous re-click with MaxTimeBetweenLeftClickForPet, then
        /// rolls ChanceBePet01; e.g. re-clicks at 10.0 and 13.2 seconds give 3.2, under 5, and then
        /// a 50 percent chance.
        /// </summary>
        private void OnReSelectCharacter(GameObject character)
        {
            float timeBetween = Time.time - mLeftDownHitTime;
            bool shouldBePet = timeBetween < MaxTimeBetweenLeftClickForPet && Random.value < ChanceBePet01;
            if (shouldBePet)
            {
                var queueComp = character.GetComponent<InteractionQueueComponent>();
                // The reaction is queued only on an idle character with nothing running and an
                // empty queue.
                if (queueComp != null && queueComp.RunningInteraction == null && queueComp.QueueCount() <= 0)
                {
                    BePetInteraction.Queue(new InteractionData(character, character, Interaction.InteractionPriority.REACTION), true);
                }
            }
            // Updated on every re-click, whether or not the pet reaction ran, so timing always
            // counts from the latest re-click.
            mLeftDownHitTime = Time.time;
        }

        /// <summary>
        /// Moves the Tab selection one step, or back one step with Shift, wrapping at both ends,
        /// then selects that character alone and asks the camera to zoom to it.
        /// </summary>
        public void ChangeSelectionIndex()
        {
            var incrementValue = 1;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                incrementValue = -1;
            }

            mCurrentTabSelectIndex += incrementValue;
            // With three ids, stepping forward from index 2 wraps to 0, and stepping back from 0
            // wraps to 2; from the initial -1, Tab selects index 0 and Shift-Tab the last.
            if (mCurrentTabSelectIndex >= mPlayableCharacterIds.Count)
            {
                mCurrentTabSelectIndex = 0;
            }
            else if (mCurrentTabSelectIndex < 0)
            {
                mCurrentTabSelectIndex = mPlayableCharacterIds.Count - 1;
            }

            // Checked after wrapping, so an empty list leaves the index at 0 and changes nothing
            // else.
            if(mPlayableCharacterIds.Count == 0)
            {
                return;
            }

            Services.CharacterManager.ClearSelectedList();
            var targetId = mPlayableCharacterIds[mCurrentTabSelectIndex];
            if (Services.CharacterManager.AddToSelectedList(targetId))
            {
                GlobalGameData.Instance.PlayUISound(SoundSelectCharacter);
                Services.UI.RequestCameraZoomToTarget(Services.CharacterManager.GetCharacter(targetId));
            }
        }

        /// <summary>
        /// A selection change clears hover and closes the menu; a roster change rebuilds the sorted
        /// Tab list and locates the selected id in it, giving -1 when absent; a relationship change
        /// clears hover so the next update rebuilds the tooltip.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            switch (eventType)
            {
                case GlobalEventType.kCharacterSelectChanged:
                    OnMouseExit();
                    mInteractionMenu.Hide();
                    break;
                case GlobalEventType.kPlayerControllableCharacterAdded:
                case GlobalEventType.kPlayerControllableCharacterRemoved:
                    // Whenever a character changes, need to update the InteractionMenuWidget list of characters
                    mPlayableCharacterIds = new List<long>(Services.CharacterManager.GetPlayerControllableCharacterIds());
                    // Sorting the list would keep a consistent order between different list creation
                    mPlayableCharacterIds.Sort((x, y) => x.CompareTo(y));
                    var objId = Services.UI.SelectedObjectId;
                    mCurrentTabSelectIndex = mPlayableCharacterIds.FindIndex((i) => i == objId);
                    break;
                case GlobalEventType.kRelationshipTypeChanged:
                    OnMouseExit();
                    break;
            }
        }
    }
}
