/*
 * Fills a details panel with a game object's localized name, description and abilities, and keeps
 * the abilities current by listening for ability-change events keyed to that object's instance ID.
 * ShowDetails records the object and registers listeners through ListenToEvent, OnEvent redraws
 * the abilities while an object is shown, and Hide unregisters each recorded event and clears the
 * displayed state.
 */
using System.Collections.Generic;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets.Abilities;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets.Details
{
  public class BaseDetailsWidget : MonoBehaviour, IGlobalEventHandler{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public AbilitiesGrid AbilitiesPanel;
    /// <summary>
    /// Instance ID of the shown object, passed as the key when listeners are added and removed;
    /// Hide resets it to zero.
    /// </summary>
    public int mDisplayedInstanceId;

    /// <summary>
    /// Events registered for the current object, so Hide knows which listeners to remove.
    /// </summary>
    protected List<GlobalEventType> mListenedEvents = new List<GlobalEventType>();
    protected GameObject CurrentlyDisplayed { get; private set; }

    public virtual void OnStartup()
    {
    }

    public virtual void ShowDetails(GameObject obj)
    {
      CurrentlyDisplayed = obj;
      mDisplayedInstanceId = obj.GetInstanceID();

      this.Name.text = Localization.GetName(obj, false);
      this.Description.text = Localization.GetDescription(obj);

      AbilitiesPanel.ShowAbilities(obj);

      mListenedEvents.Clear();
      ListenToEvent(GlobalEventType.kAbilitiesChanged);
    }

    protected virtual void ListenToEvent(GlobalEventType eventType)
    {
      Services.EventsManager.AddListener(eventType, gameObject, mDisplayedInstanceId);
      mListenedEvents.Add(eventType);
    }

    public virtual void Hide()
    {
      foreach (var eventType in mListenedEvents)
      {
        Services.EventsManager.RemoveListener(eventType, gameObject.GetInstanceID(), mDisplayedInstanceId);
      }

      mListenedEvents.Clear();

      mDisplayedInstanceId = 0;
      CurrentlyDisplayed = null;
    }

    public virtual bool ValidForObject(GameObject obj)
    {
      return true;
    }

    public virtual void OnEvent(GlobalEventType eventType, UnityEngine.EventSystems.BaseEventData eventData)
    {
      if (eventType == GlobalEventType.kAbilitiesChanged)
      {
        // After Hide this is null, so a late event does not redraw a cleared panel.
        if (CurrentlyDisplayed != null)
        {
          AbilitiesPanel.ShowAbilities(CurrentlyDisplayed);
        }
      }
    }
  }
}
