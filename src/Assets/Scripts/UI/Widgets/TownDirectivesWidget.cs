using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using static Assets.Scripts.Service.TownManager;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace Assets.Scripts.UI.Widgets
{
    // A UI widget that allows the player to select the current directive for their town's NPCs.
    public class TownDirectivesWidget : MonoBehaviour, IGlobalEventHandler, ExpandToggleButton.IExpandable
    {
        [Header("Directives")]
        public Image DirectiveImage;
        public Button[] AllButtons;

        // Expand/Collapse button
        public GameObject ButtonsContainer;
        public Image ExpandCollapseImage;
        public Sprite ExpandedSprite;
        public Sprite CollapsedSprite;

        // Unity Lifecycle
        private void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kTownDirectiveChanged, gameObject);

            // Initialize the button image to display the current directive
            DirectiveImage.sprite = AllButtons[(int)Services.Town.CurrentWorkDirective].image.sprite;

            // Start collapsed
            Collapse();
        }

        // ExpandToggleButton.IExpandable
        public void Collapse()
        {
            ButtonsContainer.SetActive(false);
            ExpandCollapseImage.sprite = CollapsedSprite;
        }

        public void Expand()
        {
            ButtonsContainer.SetActive(true);
            ExpandCollapseImage.sprite = ExpandedSprite;
        }

        public bool IsExpanded()
        {
            return ButtonsContainer.activeInHierarchy;
        }

        // IGlobalEventHandler
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            // Can only get a Directive change event, so update the current directive icon
            DirectiveImage.sprite = AllButtons[(int)Services.Town.CurrentWorkDirective].image.sprite;

            // If buttons are expanded, collapse them
            if (IsExpanded())
            {
                Collapse();
            }
        }

        // Button handling
        public void OnTownDirectiveButtonClicked(int buttonIndex)
        {
            WorkDirective directive = (WorkDirective)buttonIndex;
            Services.Town.SetTownDirective(directive);

            // Collapse the buttons after picking a directive
            Collapse();
        }

        public void ToggleExpandCollapse()
        {
            if (IsExpanded()) { Collapse(); }
            else { Expand(); }
        }
    }
}
