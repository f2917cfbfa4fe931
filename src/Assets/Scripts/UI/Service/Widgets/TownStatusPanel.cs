/*
 * Runs the town status panel: the town applicants dialog toggle, the town rating, the editable
 * town name and the collapsible info tabs. Start creates the applicants dialog once under the UI
 * dialog container, closes it, subscribes to global events and fills the name and crafting tabs.
 * OnEvent sends each subscribed event to the matching partial refresh. Editing the name swaps the
 * label for an input field. Ending the edit stores the name in the town service and swaps back. As
 * an expandable, the panel collapses and expands by hiding or showing AllTabs.
 */
using System;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI.Widgets {
  public class TownStatusPanel : MonoBehaviour, IGlobalEventHandler, ExpandToggleButton.IExpandable {

    [Header("Applicants")]
    public AddNewCharacterDialog AddCharacterDialogPrefab;
    public GameObject TownApplicantsButton;
    public Image      OpenApplicantsButtonImage;
    public Sprite     ApplicantsDialogOpen;
    public Sprite     ApplicantsDialogClosed;
    public GameObject NewApplicantsAvailableVisual;

    [Header("TownRating")]
    public TownRatingWidget TownRating;

    [Header("Town Name Modification")]    
    public TextMeshProUGUI TownNameText;
    public Button          EditNameButton;
    public TMP_InputField  TownNameInput;

    [Header("Town Info Tabs")]
    public GameObject         AllTabs;
    public TownCraftingPanel  CraftingPanel;

    [Header("Town Directive Modification")]
    
    private AddNewCharacterDialog mInstantiatedAddCharacterDialog;

    void Awake()
    {
      // The new-applicants indicator is optional here and starts hidden.
      if ( null != NewApplicantsAvailableVisual ) {
        NewApplicantsAvailableVisual.SetActive( false );
      }
      EditNameButton.onClick.AddListener( ShowEditNameInput );
      TownNameInput.onEndEdit.AddListener( OnEditedName );
    }

    private void Start() {
      // Creates the dialog only once and only when a prefab is assigned, so the panel can exist
      // without one.
      if ( mInstantiatedAddCharacterDialog == null && AddCharacterDialogPrefab != null ) {
        mInstantiatedAddCharacterDialog = Instantiate( AddCharacterDialogPrefab, Services.UI.DialogContainer );
        // Moving the dialog to the first sibling draws it behind the container's other children
        // before it is closed.
        mInstantiatedAddCharacterDialog.transform.SetAsFirstSibling();
        mInstantiatedAddCharacterDialog.Close();
      }
      Services.EventsManager.AddListener( GlobalEventType.kTownApplicantsRefreshed, gameObject );
      Services.EventsManager.AddListener( GlobalEventType.kTownApplicantsChanged, gameObject );
      Services.EventsManager.AddListener( GlobalEventType.kShowTownApplicantsWidget, gameObject );
      Services.EventsManager.AddListener( GlobalEventType.kPopularityChanged, gameObject );
      Services.EventsManager.AddListener( GlobalEventType.kNewTownAbilitiesDetected, gameObject );
      Services.EventsManager.AddListener( GlobalEventType.kPostLevelLoadComplete, gameObject );

      UpdateTownNameText();
      CraftingPanel.UpdateTabAvailability();
    }

    public void UpdateTownNameText() {
      string name = Services.Town.PlayerAssignedName;
      // An empty or whitespace-only player name falls back to the level's localized name, and the
      // input placeholder is left unchanged.
      if ( string.IsNullOrWhiteSpace( name ) ) {
        TownNameText.text = LevelDefinition.GetLocalizedLevelName( Services.Persistence.LevelName );
      }
      else { 
        TownNameText.text          = name;
        // The placeholder shows the current name, so the empty input field starts with it as a
        // hint.
        TownNameInput.placeholder.GetComponent<TextMeshProUGUI>().text = name;
      }
      // Every refresh returns the panel to display mode: label and edit button shown, input field
      // hidden.
      TownNameInput.gameObject.SetActive( false );
      TownNameText.gameObject.SetActive( true );
      EditNameButton.gameObject.SetActive( true );
    }


    public void UpdateVisuals() {
      
      TownRating.UpdateVisuals();

      if ( null != OpenApplicantsButtonImage ) {
        // The button image reflects whether the applicants dialog is currently open.
        OpenApplicantsButtonImage.sprite = IsApplicantsWindowOpen()? ApplicantsDialogOpen : ApplicantsDialogClosed;
      }
      // The applicants button appears only while at least one applicant is waiting.
      TownApplicantsButton.SetActive(Services.Town.CurrentApplicants.Count > 0 );
    }

    public bool IsApplicantsWindowOpen() {
      // Uses activeInHierarchy, so the dialog counts as closed if it or any parent is inactive.
      // This relies on the dialog created in Start.
      return mInstantiatedAddCharacterDialog.gameObject.activeInHierarchy;
    }

    public void ViewTownApplicants() {
      if ( null != mInstantiatedAddCharacterDialog ) {
        // Each call flips the dialog between open and closed, then updates the button and hides
        // the new-applicants indicator.
        if ( IsApplicantsWindowOpen() ) {
          mInstantiatedAddCharacterDialog.Close();
        } else {
          mInstantiatedAddCharacterDialog.Show();
        }
        UpdateVisuals();
        NewApplicantsAvailableVisual.SetActive( false );
      }
    }



    private void ShowEditNameInput() {
      TownNameText.gameObject.SetActive( false );
      TownNameInput.gameObject.SetActive( true );
      EditNameButton.gameObject.SetActive( false );
      // Selecting the input field lets keyboard typing go into it immediately.
      EventSystem.current.SetSelectedGameObject( TownNameInput.gameObject );
    }

    /// <summary>
    /// Whatever was typed is stored as is. An empty entry makes UpdateTownNameText show the level
    /// name again.
    /// </summary>
    public void OnEditedName( string newName ) {
      Services.Town.PlayerAssignedName = newName;
      UpdateTownNameText();
    }

    public void OnEvent( GlobalEventType eventType, BaseEventData eventData ) {
      switch ( eventType ) {
        case GlobalEventType.kTownApplicantsChanged:
          UpdateVisuals();
          break;
        case GlobalEventType.kPopularityChanged:
          TownRating.UpdateVisuals();
          break;
        case GlobalEventType.kTownApplicantsRefreshed:
          // A refresh lights the new-applicants indicator and rechecks the button visibility,
          // without redrawing the rating.
          if ( null != NewApplicantsAvailableVisual ) {
            NewApplicantsAvailableVisual.SetActive( true );
          }
          TownApplicantsButton.SetActive(Services.Town.CurrentApplicants.Count > 0);
          break;
        
        case GlobalEventType.kShowTownApplicantsWidget:
          ViewTownApplicants();
          break;

        // Both a finished level load and newly detected town abilities recompute which crafting
        // tabs are available.
        case GlobalEventType.kPostLevelLoadComplete:
        case GlobalEventType.kNewTownAbilitiesDetected:
          CraftingPanel.UpdateTabAvailability();
          break;
      }
    }

    public void Collapse() {
      AllTabs.SetActive( false );
    }

    public void Expand() {
      AllTabs.SetActive( true );
    }


    /// <summary>
    /// Uses activeSelf, so the panel reports its own expanded flag even while a parent is hidden.
    /// </summary>
    public bool IsExpanded() {
      return AllTabs.activeSelf;
    }
  }
}
