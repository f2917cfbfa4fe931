/*
 * Shows a sorted column of cards for the player-controllable characters, keeping two reusable
 * pools of card objects: one for full-size rows and one for mini cards. Rebuilds happen on enable
 * and on each subscribed event, but only after the post-level-load event has set the initialized
 * flag. ToggleCardSize switches pools, hides the pool being left, resizes the panel's width, and
 * rebuilds the list. Collapse and Expand call that toggle through the expandable interface, and
 * hovering the pointer shows the background.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;
using UnityEngine.UI;
using Guid = System.Guid;

namespace Assets.Scripts.UI.Widgets.Citizens
{
    public class CitizensCardDisplay : MonoBehaviour, IComparer<Guid>, IGlobalEventHandler, ExpandToggleButton.IExpandable, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        public CitizenCard RowPrefab;
        public CitizenCardMini MiniCardPrefab;
        public Transform Container;
        public Image Background;

        /// <summary>
        /// Set only by the post-level-load event; until then, add and remove events and OnEnable do
        /// not build any cards.
        /// </summary>
        private bool mIsInitialized = false;

        public int CollapsedSizeWidth = 100;

        /// <summary>
        /// Both pools are children of Container and grow on demand; cards are reused by position
        /// and hidden, never destroyed, when not needed.
        /// </summary>
        private List<CardBase> mCitizenCards = new List<CardBase>();
        private List<CardBase> mMiniCards = new List<CardBase>();

        private bool mIsFullSizedCards = true;
        private int mFullSizeWidth           = 375;

        private void Awake()
        {
            // Takes the panel's starting width as the full-size width, so expanding again restores
            // it; the background stays hidden until the pointer enters.
            var size = ((RectTransform) transform).sizeDelta;
            mFullSizeWidth = Mathf.RoundToInt(size.x);
            Background.enabled = false;
        }

        void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kDelayedPlayerControllableCharacterAdded, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterRemoved, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kPostLevelLoadComplete, gameObject);
        }

        void OnEnable()
        {
            if(mIsInitialized)
                DisplayCitizens();
        }

        /// <summary>
        /// Sorter of citizens used for displaying them with sort
        /// </summary>
        public int Compare(Guid x, Guid y)
        {
            // If either character has no description or no profession component, the pair counts
            // as equal.
            var xDescription = Services.CharacterManager.GetCharacterDescription(x);
            var yDescription = Services.CharacterManager.GetCharacterDescription(y);
            if (xDescription == null || yDescription == null)
                return 0;
            
            var xProf = xDescription.GetComponent<ProfessionComponent>();
            var yProf = yDescription.GetComponent<ProfessionComponent>();

            if (xProf == null || yProf == null)
                return 0;
            
            // Ranks a profession at ten times its enum value, minus one for an apprentice, and
            // returns y minus x so higher ranks sort first. For example, profession 2 gives 20 and
            // its apprentice gives 19, so Compare(master, apprentice) is -1 and the master comes
            // first.
            var xValue = (int) xProf.CurrentProfessionType * 10;
            var yValue = (int) yProf.CurrentProfessionType * 10;
            if (xProf.CurrentProfessionTuning.IsApprenticeProfession)
                xValue--;
            if (yProf.CurrentProfessionTuning.IsApprenticeProfession)
                yValue--;
            
            var comp = yValue - xValue;

            return comp;
        }

        public void DisplayCitizens()
        {
            var inCharacterSelect = Services.UI.GetCurrentState() as InCharacterSelectState;

            int index = 0;
            var guids = new List<Guid>(Services.CharacterManager.GetPlayerControllableCharacterGuids());

            guids.Sort(this);

            var cards = mIsFullSizedCards ? mCitizenCards : mMiniCards;
            foreach (var guid in guids)
            {
                GameObject character = Services.CharacterManager.GetCharacter(guid);
                // In the character select state, characters that are missing or not selectable are
                // skipped without using a card slot, so the cards stay packed.
                if (inCharacterSelect != null && (character == null || !inCharacterSelect.IsSelectable(character)))
                    continue;
                
                CardBase displayBase;

                if (index < cards.Count)
                {
                    displayBase = cards[index];
                }
                else
                {
                    if (mIsFullSizedCards)
                        displayBase = Instantiate(RowPrefab, Container);
                    else
                        displayBase = Instantiate(MiniCardPrefab, Container);
                    
                    cards.Add(displayBase);
                }

                // A card may take the slot but stay hidden if it cannot show this citizen.
                bool visible = displayBase.TryDisplayCitizen(guid);
                displayBase.SetVisible(visible);

                index++;
            }

            // Any pooled cards left after the last citizen are cleared with Guid.Empty and hidden.
            for (; index < cards.Count; index++)
            {
                cards[index].TryDisplayCitizen(Guid.Empty);
                cards[index].SetVisible(false);
            }
        }

        public void ToggleCardSize()
        {
            mIsFullSizedCards = !mIsFullSizedCards;

            var rt = (RectTransform) transform;
            // update size
            var size = rt.sizeDelta;
            
            // Both pools share Container, so the pool being switched away from must be emptied and
            // hidden before the other is filled.
            if (mIsFullSizedCards)
            {
                foreach (var card in mMiniCards)
                {
                    card.TryDisplayCitizen(Guid.Empty);
                    card.SetVisible(false);
                }
                size.x = mFullSizeWidth;
            }
            else
            {
                foreach (var card in mCitizenCards)
                {
                    card.TryDisplayCitizen(Guid.Empty);
                    card.SetVisible(false);   
                }
                size.x = CollapsedSizeWidth;
            }

            rt.sizeDelta = size;
            
            DisplayCitizens();
        }

        public void OnEvent(GlobalEventType eventType, UnityEngine.EventSystems.BaseEventData eventData)
        {
            // Every subscribed event triggers a rebuild once initialized; the load event itself
            // both initializes and triggers the first build.
            if(eventType == GlobalEventType.kPostLevelLoadComplete)
                mIsInitialized = true;

            if(mIsInitialized)
                DisplayCitizens();
        }

        #region ExpandToggleButton.IExpandable

        public void Collapse()
        {
            if(mIsFullSizedCards)
                ToggleCardSize();
        }

        public void Expand()
        {
            if(!mIsFullSizedCards)
                ToggleCardSize();
        }

        public bool IsExpanded()
        {
            return mIsFullSizedCards;
        }

        #endregion

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Background.enabled = true;
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Background.enabled = false;
        }
        
    }
}
