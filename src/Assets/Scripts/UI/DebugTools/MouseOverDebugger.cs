/*
 * Fills a dropdown with every UIService.DebuggerMessageType name, preselects the type currently
 * set on Services.UI, and writes each later choice back to it. Awake registers the listener before
 * Start sets the value, so that assignment may fire it, writing back the same type.
 */
using Assets.Scripts.Service;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Scripts.UI.DebugTools
{
  public class MouseOverDebugger : MonoBehaviour
  {

    public Dropdown DebugTypeDropdown;


    private void Awake()
    {
      DebugTypeDropdown.onValueChanged.AddListener(OnDropDownChanged);
    }


    void Start()
    {
      var setting = new List<Dropdown.OptionData>();
      int defaultIndex = 0;

      int i=0;
      foreach(UIService.DebuggerMessageType type in Enum.GetValues(typeof(UIService.DebuggerMessageType)))
      {
        setting.Add(new Dropdown.OptionData(type.ToString()));
        // Options are added in enumeration order, so i is the option's index.
        if (type == Services.UI.CurrentlyDisplayedDebuggerMessage) defaultIndex = i;

        i++;
      }

      DebugTypeDropdown.options = setting;
      DebugTypeDropdown.value = defaultIndex;
    }






    private void OnDropDownChanged(int newValue)
    {
      var messageData = DebugTypeDropdown.options[newValue];
      // Parses the option text back to the enum, relying on Start having filled it from ToString.
      UIService.DebuggerMessageType newMessageType = (UIService.DebuggerMessageType)Enum.Parse(typeof(UIService.DebuggerMessageType), messageData.text);
      Services.UI.CurrentlyDisplayedDebuggerMessage = newMessageType;
    }



  }
}
