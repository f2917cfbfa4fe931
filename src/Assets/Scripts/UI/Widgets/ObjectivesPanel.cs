/*
 * Keeps the objectives panel current by listening for objective, day and character-objective
 * events. It fills pooled rows for town objectives and character requests, and shows the day
 * number. Rows are reused by position, created only when the pool is too small, and extra rows are
 * hidden rather than destroyed. Listeners are added in OnEnable and removed in OnDisable.
 */
using System.Collections.Generic;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets.Objectives;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.Widgets
{
  public class ObjectivesPanel :
    MonoBehaviour,
    IGlobalEventHandler,
    IEventSystemHandler
  {
    [SerializeField]
    private TextMeshProUGUI m_TimeRemainingText;
    [SerializeField]
    private Transform m_ObjectiveListParent;
    [SerializeField]
    private ObjectiveListItem m_ListItemPrefab;
    public CharacterObjectiveListItem CharacterObjectiveItemPrefab;
    public Transform CharacterObjectiveListParent;
    public TextMeshProUGUI NumCharObjectivesText;
    public LocalizedString CharObjectivesTitle;
    private List<ObjectiveListItem> mDisplayedObjects = new();
    private List<CharacterObjectiveListItem> mCharacterDisplayedObjects = new();

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      // Character-objective events refresh only the character list. Every other event, including
      // day changes, refreshes the day text and the objective list.
      if (eventType == GlobalEventType.kTownCharacterObjectivesChanged)
      {
        UpdateCharacterObjectives();
      }
      else
      {
        UpdateDaysText();
        var objectives = Services.Objectives.GetObjectives();
        if (objectives == null)
          return;
        int index = 0;
        foreach (var tracker in objectives)
        {
          ObjectiveListItem previewObjective;
          if (index >= mDisplayedObjects.Count)
          {
            previewObjective = Instantiate(m_ListItemPrefab, m_ObjectiveListParent);
            mDisplayedObjects.Add(previewObjective);
          }
          else
          {
            previewObjective = mDisplayedObjects[index];
          }
          previewObjective.gameObject.SetActive(true);
          previewObjective.SetTracker(tracker);
          ++index;
        }
        // Leftover pooled rows from a longer earlier list are hidden.
        for (; index < mDisplayedObjects.Count; ++index)
        {
          mDisplayedObjects[index].gameObject.SetActive(false);
        }
      }
    }

    private void UpdateCharacterObjectives()
    {
      int index = 0;
      var questsAndCharRequests = Services.Objectives.GetQuestsAndCharRequests();
      if (questsAndCharRequests == null)
      {
        CharacterObjectiveListParent.gameObject.SetActive(false);
      }
      else
      {
        CharacterObjectiveListParent.gameObject.SetActive(true);
        foreach (var charObjectiveTracker in questsAndCharRequests)
        {
          CharacterObjectiveListItem characterObjectiveListItem;
          // Rows still animating are skipped and keep their slot, so each tracker goes to the next
          // idle row. index counts every slot passed, including the skipped ones.
          do
          {
            if (index >= mCharacterDisplayedObjects.Count)
            {
              characterObjectiveListItem = Instantiate(CharacterObjectiveItemPrefab, CharacterObjectiveListParent);
              mCharacterDisplayedObjects.Add(characterObjectiveListItem);
            }
            else
            {
              characterObjectiveListItem = mCharacterDisplayedObjects[index];
            }
            ++index;
          }
          while (characterObjectiveListItem.IsAnimating);

          // The count shown includes animating rows that were stepped over.
          NumCharObjectivesText.text = Localization.LocalizeString(CharObjectivesTitle, index);
          characterObjectiveListItem.gameObject.SetActive(true);
          characterObjectiveListItem.UpdateDisplay(charObjectiveTracker);
        }
        for (; index < mCharacterDisplayedObjects.Count; ++index)
        {
          // Trailing rows that are still animating are left visible.
          if (!mCharacterDisplayedObjects[index].IsAnimating)
          {
            mCharacterDisplayedObjects[index].gameObject.SetActive(false);
          }
        }
      }
    }

    private void UpdateDaysText()
    {
      if (m_TimeRemainingText != null)
      {
        // Days is offset by one for display, so Days 0 shows as 1.
        int num = Services.DateTime.GetFormattedDate().Days + 1;
        m_TimeRemainingText.text = num.ToString();
      }
    }

    private void OnEnable()
    {
      Services.EventsManager
        .AddListener(GlobalEventType.kObjectivesUpdated, gameObject);
      Services.EventsManager
        .AddListener(GlobalEventType.kDayChanged, gameObject);
      Services.EventsManager
        .AddListener(GlobalEventType.kTownCharacterObjectivesChanged, gameObject);
      // Refreshes at once with null event data, since events sent while the panel was disabled
      // were not received.
      OnEvent(GlobalEventType.kObjectivesUpdated, null);
      UpdateCharacterObjectives();
    }

    private void OnDisable()
    {
      // Listener removal is skipped while services shut down.
      if (Services.IsShuttingDown)
        return;
      Services.EventsManager.RemoveListener(
          GlobalEventType.kObjectivesUpdated, gameObject.GetInstanceID());
      Services.EventsManager
        .RemoveListener(GlobalEventType.kDayChanged, gameObject.GetInstanceID());
      Services.EventsManager
        .RemoveListener(GlobalEventType.kTownCharacterObjectivesChanged, gameObject.GetInstanceID());
    }
  }
}
