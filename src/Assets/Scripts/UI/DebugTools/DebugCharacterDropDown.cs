/*
 * Lists every character from the character manager in a dropdown, with index 0 as a "Select a
 * Character" prompt. Options are rebuilt on enable and whenever the global character
 * added-or-removed event arrives while listening. Picking an option parses a numeric id from the
 * parentheses at the end of its text and stores the matching character in Selected. Visibility is
 * reference-counted: IncrementVisibility initializes the object, may preselect the focused
 * character and activates it; DecrementVisibility deactivates it once the count falls to zero or
 * below.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;

using UnityEngine.UI;

using Dropdown = UnityEngine.UI.Dropdown;


namespace Assets.Scripts.UI.DebugTools
{
  public class DebugCharacterDropDown : MonoBehaviour, IGlobalEventHandler
  {
    /// <summary>
    /// Holds the last resolved character; choosing the prompt, or any option without an id, leaves
    /// it unchanged.
    /// </summary>
    public GameObject Selected;

    private Dropdown mDropdown;
    /// <summary>
    /// May go negative if decrements outnumber increments, and later increments must first bring it
    /// back above zero.
    /// </summary>
    private int mKeepVisibleRequests;

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      UpdateListOfCharacters();
    }

    private void OnEnable()
    {
      Services.EventsManager.AddListener(GlobalEventType.kCharacterAddedOrRemoved,
                                         gameObject);
      // OnEnable listens by GameObject while OnDisable removes the listener by that object's
      // instance id.
      EnsureInitialized();
    }

    private void OnDisable()
    {
      Services.EventsManager.RemoveListener(GlobalEventType.kCharacterAddedOrRemoved,
                                            gameObject.GetInstanceID());
    }

    /// <summary>
    /// Can run before OnEnable because IncrementVisibility calls it while the object may still be
    /// inactive; the null check hooks OnValueChanged only once.
    /// </summary>
    private void EnsureInitialized()
    {
      if(mDropdown == null)
      {
        mDropdown = GetComponent<Dropdown>();
        mDropdown.onValueChanged.AddListener(OnValueChanged);
      }

      UpdateListOfCharacters();
    }

    private void OnValueChanged(int newValue)
    {
      string dropDownAssetName = mDropdown.options[newValue].text;
      long charIdFromDropDownAssetName = GetIdFromDropDownString(dropDownAssetName);
      if(charIdFromDropDownAssetName != 0)
      {
        Selected = Services.CharacterManager.GetCharacter(charIdFromDropDownAssetName);
      }
    }

    private long GetIdFromDropDownString(string name)
    {
      // Takes the text after the last '(' and drops the final character. For example, "Bob (42)"
      // becomes "42)" and then "42". Text with no '(' gives 0, and long.Parse throws when the
      // remaining text is not a whole number.
      int index = name.LastIndexOf('(');
      if (index >= 0)
      {
        string id = name.Substring(index + 1);
        id = id.Substring(0, id.Length - 1);
        return long.Parse(id);
      }
      return 0;
    }

    private void UpdateListOfCharacters()
    {
      var options = new List<Dropdown.OptionData>();
      // The prompt has no parentheses, so it parses to id 0, which OnValueChanged skips.
      options.Add(new Dropdown.OptionData("Select a Character"));
      foreach (GameObject go in Services.CharacterManager.GetAllCharacters())
      {
        // Option text is the GameObject name, so selection depends on that name ending in "(id)".
        options.Add(new Dropdown.OptionData(go.name));
      }
      mDropdown.options = options;
    }

    private int FindIndexOfCurrentlySelectedCharacter()
    {
      // Returns the first option whose id the UI reports as selected, or 0 for the prompt when no
      // option matches.
      for(int i = 0; i < mDropdown.options.Count; ++i)
      {
        long id = GetIdFromDropDownString(mDropdown.options[i].text);
        if(Services.UI.IsSelectedObject(id))
        {
          return i;
        }
      }
      return 0;
    }

    public void SelectCurrentlyFocusedCharacter()
    {
      mDropdown.value = FindIndexOfCurrentlySelectedCharacter();
    }

    public void IncrementVisibility()
    {
      mKeepVisibleRequests++;

      // Starting from 0, one increment gives 1 and shows the dropdown. Starting from -1, one
      // increment only reaches 0, and the dropdown stays hidden.
      if (mKeepVisibleRequests > 0)
      {
        EnsureInitialized();
        // Preselects only while the prompt is showing, so an earlier explicit choice is kept.
        if (mDropdown.value == 0 && mDropdown.options.Count > 0)
        {
          mDropdown.value = FindIndexOfCurrentlySelectedCharacter();
        }
        gameObject.SetActive(true);
      }
    }

    public void DecrementVisibility()
    {
      mKeepVisibleRequests--;

      if (mKeepVisibleRequests <= 0)
      {
        gameObject.SetActive(false);
      }
    }
  }
}
