using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.StateMachine;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    /// <summary>
    /// Displays the build panel and handles building placement and validation.
    /// </summary>
    public class BuildPanel : MonoBehaviour, IGlobalEventHandler
    {
        [Header("Info Panel")]
        public BuildDetailPopup DetailsPopup;
        public TextMeshProUGUI TitleLabel;  // contains name of building type hovered over
        public Image BuildingThumbnail;     // image of building type hovered over
        public TextMeshProUGUI DescriptionLabel; // description of building type hovered over
        public TextMeshProUGUI CostsLabel;      // displays what the build costs
        public Button BuildButton;
        public TooltipTrigger NotEnoughResourcesTooltip;
        public AbilityAssetDefinition MoveOrSellItemAbility;

        [Header("Tabs")]
        // tabbing
        public TabGroup Tabs;
        /// <summary>
        /// Indexed by tab index, so the order must match the tabs in Tabs.
        /// </summary>
        public BuildAbilityList[] Lists;

        public int IconIndexCanBeBuiltNow = 0;
        public int IconIndexAlreadyBuilt = 1;

        /// <summary>
        /// Index into Lists; it must stay within Lists.Length.
        /// </summary>
        private int mCurrentlySelectedTab = 0;

        public UserlessPlaceObjectAbility SelectedAbility { get; private set; }

        private void Awake()
        {
            // Owners are set in Awake so lists can call IsCurrentlySelectedTab before the first
            // ShowPanel.
            for (int i = 0; i < Lists.Length; i++)
            {
                Lists [i].SetOwner(this);
            }
            if (BuildButton != null)
            {
                BuildButton.onClick.AddListener(OnBuildClicked);
            }
        }

        private void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kGatherableChangedInInventory, gameObject); // updates the resource amounts in the team's storage
            Services.EventsManager.AddListener(GlobalEventType.kTownProfessionalsChanged, gameObject);
        }

        /// <summary>
        /// Such a function should never be needed but quick fix for legacy code
        /// </summary>
        public bool CanAddSelected(ItemDialogRow row)
        {
            return true;
        }

        /// <summary>
        /// Call this to close the panel.
        /// Performs necessary cleanup.
        /// </summary>
        public void ClosePanel()
        {
            gameObject.SetActive(false);
        }

        public void OnCloseButtonClicked()
        {
            InBuildState bs = Services.UI.GetCurrentState() as InBuildState;
            if (bs != null)
            {
                bs.OnEsc();
            }
        }

        /// <summary>
        /// Call this to show the panel.
        /// Refreshes all lists and "tabs" to the correct state
        /// </summary>
        public void ShowPanel()
        {
            int count = Lists.Length;
            for (int i = 0; i < count; i++)
            {
                Lists [i].UpdateList();
            }

            gameObject.SetActive(true);

            // Passes false because every list was just refreshed above.
            OnTabChanged(Tabs.GetOpenedTabIndex(), false);
        }

        // this is an editor callback signature, puts the build panel in the correct state
        // depending on the build type of the opened tab
        public void OnTabChanged(int index)
        {
            OnTabChanged(index, true);
        }

        /// <summary>
        /// Switching tabs stops any placement in progress and hides the details popup.
        /// </summary>
        public void OnTabChanged(int index, bool update)
        {
            mCurrentlySelectedTab = index;
            InBuildState bs = Services.UI.GetCurrentState() as InBuildState;
            if (bs != null)
            {
                bs.StopPlacing(true);
            }
            if (DetailsPopup != null)
            {
                DetailsPopup.gameObject.SetActive(false);
            }
            if (update)
            {
                Lists[index].UpdateList();
            }
        }

        public bool IsCurrentlySelectedTab(BuildAbilityList list)
        {
            return Lists[mCurrentlySelectedTab] == list;
        }

        /// <summary>
        /// This method is called when obj is actually placed.
        /// </summary>
        public void OnPlacementFinalized(GameObject placed)
        {
            UpdateSelectedAbility(SelectedAbility); //call to refresh the lists
        }

        public void OnPlacementCanceled()
        {
            UpdateSelectedAbility(SelectedAbility); //call to refresh the lists
        }

        /// <summary>
        /// With a non-null ability the current UI state must be InBuildState, because bs is
        /// dereferenced. Selection is cleared while an object is being placed.
        /// </summary>
        public void UpdateSelectedAbility(UserlessPlaceObjectAbility ability, bool fromBuildButton = false)
        {
            InBuildState bs = Services.UI.GetCurrentState() as InBuildState;
            if (ability == null || bs.IsTryingToPlaceObject)
            {
                SelectedAbility = null;
                return;
            }

            SelectedAbility = ability;

            // Only the build button path uses the ability right away.
            if (fromBuildButton && SelectedAbility != null)
            {
                SelectedAbility.TryUse(null);
            }
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            // Hidden panels skip refreshing, because ShowPanel refreshes every list anyway.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            int count = Lists.Length;
            for (int i = 0; i < count; i++)
            {
                Lists [i].UpdateList();
            }
        }

        private void OnBuildClicked()
        {
            if (SelectedAbility != null)
            {
                SelectedAbility.TryUse(null);
            }
        }

        public void OnMoveDecoButtonClicked()
        {
            MoveOrSellItemAbility.TryUse(gameObject);
        }
    }
}
