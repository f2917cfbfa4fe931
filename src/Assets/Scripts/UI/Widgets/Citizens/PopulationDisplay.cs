/*
 * Keeps a text label showing the current number of player-controlled characters against the town's
 * population limit, formatted through a localized string with those two numbers as arguments. It
 * sets the label once at Start, then rebuilds it on every subscribed event (character added,
 * character removed, limit changed), without checking which event arrived.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.Widgets.Citizens
{
    /// <summary>
    /// Helper class for displaying housing space owned count
    /// Has listeners for spawn and destroying characters
    /// </summary>
    public class PopulationDisplay : MonoBehaviour, IGlobalEventHandler
    {
        public LocalizedString Population;

        public TextMeshProUGUI PopulationCount;

        void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterAdded, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterRemoved, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kPopulationLimitChanged, gameObject);

            UpdatePopulationText();
        }

        public void OnEvent(GlobalEventType eventType, UnityEngine.EventSystems.BaseEventData eventData)
        {
            UpdatePopulationText();
        }

        private void UpdatePopulationText()
        {
            int currentPopulation = Services.CharacterManager.NumPlayerControlledCharacters;
            int housingSpaceOwned = Services.Town.GetPopulationLimit();

            PopulationCount.text = Assets.Scripts.Service.Localization.LocalizeString(Population, currentPopulation, housingSpaceOwned);
        }
    }
}
