/*
 * Lists one owner object's running and queued interactions on a fixed set of four buttons, and
 * places a marker in the world when an interaction reports a route destination. ShowInteractions
 * first resets the panel. It then records the owner's object id and instance id, subscribes to
 * queue-change events for that instance, and fills the buttons. OnEvent refills the buttons only
 * when the event names the same owner. HideAndReset hides every button, returns the marker to the
 * pool and unsubscribes. It runs on Awake and whenever the panel is disabled, so a hidden panel
 * keeps no listener.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.StateMachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.UI.Widgets.InteractionQueue
{
  public class InteractionQueuePanel : MonoBehaviour, IGlobalEventHandler
  {
    public InteractionVisualButton InteractionVisualPrefab;

    public GameObject RouteDestinationVisualizerPrefab;

    public Transform Container;

    private List<InteractionVisualButton> mButtons = new List<InteractionVisualButton>();

    private GameObject mRouteDestinationVisualizer;

    private long mCurrentlyDisplayedId;

    private int mDisplayedInstanceId;

    private void Awake()
    {
      // The four buttons are created once, and the display never grows beyond them.
      for (int i = 0; i < 4; i++)
      {
        InteractionVisualButton interactionVisualButton = Object.Instantiate(InteractionVisualPrefab, Container);
        mButtons.Add(interactionVisualButton);
        if (i == 0)
        {
          // The first button hides its arrow because nothing comes before it.
          interactionVisualButton.NextArrow.gameObject.SetActive(value: false);
        }
      }
      HideAndReset();
    }

    private void OnDisable()
    {
      HideAndReset();
    }

    private void HideAndReset()
    {
      foreach (InteractionVisualButton button in mButtons)
      {
        button.Hide();
      }
      if (mRouteDestinationVisualizer != null)
      {
        ObjectManager.ReturnToPool(mRouteDestinationVisualizer);
        mRouteDestinationVisualizer = null;
      }
      mCurrentlyDisplayedId = 0L;
      // Zero means no owner is subscribed, so there is no listener to remove.
      if (mDisplayedInstanceId != 0)
      {
        Services.EventsManager.RemoveListener(GlobalEventType.kInteractionQueueChanged, this.gameObject.GetInstanceID(), mDisplayedInstanceId);
      }
      // The instance id is cleared after removal so that a second reset does not try to remove the
      // listener again.
      mDisplayedInstanceId = 0;
    }

    public void ShowInteractions(GameObject owner)
    {
      HideAndReset();
      if (owner == null)
      {
        return;
      }
      InteractionQueueComponent interactionQueue = owner.GetComponent<InteractionQueueComponent>();
      if (interactionQueue == null)
      {
        return;
      }
      mCurrentlyDisplayedId = Utils.GetObjectId(owner);
      mDisplayedInstanceId = owner.GetInstanceID();
      // The listener is added with the owner's instance id, the same id HideAndReset uses to
      // remove it.
      Services.EventsManager.AddListener(GlobalEventType.kInteractionQueueChanged, base.gameObject, mDisplayedInstanceId);
      UpdateDisplayedInteractions(interactionQueue);
    }

    private void UpdateDisplayedInteractions(InteractionQueueComponent interactionQueue)
    {
      int buttonIndex = 0;
      // The running interaction takes the first slot, and queued interactions follow in order.
      if (interactionQueue.CurrentVisibleInteraction != null)
      {
        mButtons[buttonIndex].Show(mCurrentlyDisplayedId, interactionQueue.CurrentVisibleInteraction);
        buttonIndex++;
      }
      foreach (Interaction item in interactionQueue.GetInteractionsInQueue())
      {
        if (buttonIndex >= mButtons.Count)
        {
          break;
        }
        // The slot only advances when Show accepts the interaction. Otherwise the same button is
        // offered to the next queued item.
        if (mButtons[buttonIndex].Show(mCurrentlyDisplayedId, item))
        {
          buttonIndex++;
        }
      }
      // Buttons left over from a longer earlier queue are hidden here.
      while (buttonIndex < mButtons.Count)
      {
        mButtons[buttonIndex].Hide();
        buttonIndex++;
      }
      TryVisualizeRoute(interactionQueue);
    }

    private void TryVisualizeRoute(InteractionQueueComponent interactionQueue)
    {
      IDisplayRouteDestination displayRouteDestination = interactionQueue.GetInteraction<IDisplayRouteDestination>() as IDisplayRouteDestination;
      if (displayRouteDestination != null && displayRouteDestination.ShouldDisplayRouteDestination())
      {
        GameObject prefab = displayRouteDestination.GetDestinationDisplayPrefab();
        // The previous marker is returned before a new one is taken, so at most one marker exists
        // at a time.
        if (mRouteDestinationVisualizer != null)
        {
          ObjectManager.ReturnToPool(mRouteDestinationVisualizer);
          mRouteDestinationVisualizer = null;
        }
        if (prefab == null)
        {
          // The panel's own marker prefab is used when the interaction supplies none.
          prefab = RouteDestinationVisualizerPrefab;
        }
        mRouteDestinationVisualizer = ObjectManager.GetFromPool(prefab);
        Vector3 routeDestination = displayRouteDestination.GetRouteDestination();
        // The marker is raised 0.2 units on y above the reported destination.
        routeDestination.y += 0.2f;
        mRouteDestinationVisualizer.transform.position = routeDestination;
      } else if (mRouteDestinationVisualizer != null)
      {
        ObjectManager.ReturnToPool(mRouteDestinationVisualizer);
        mRouteDestinationVisualizer = null;
      }
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      if (eventType == GlobalEventType.kInteractionQueueChanged)
      {
        GameObjectEventData gameObjectEventData = eventData as GameObjectEventData;
        // Events about other owners are ignored by comparing object ids. The queue component is
        // read again from the triggering object.
        if (gameObjectEventData != null && gameObjectEventData.TriggeringGameObject != null && Utils.GetObjectId(gameObjectEventData.TriggeringGameObject) == mCurrentlyDisplayedId)
        {
          UpdateDisplayedInteractions(gameObjectEventData.TriggeringGameObject.GetComponent<InteractionQueueComponent>());
        }
      }
    }
  }
}
