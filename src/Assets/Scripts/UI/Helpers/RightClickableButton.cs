/*
 * Invokes Event only for right-button clicks on this object; left and middle clicks do nothing
 * here.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Helpers
{
  public class RightClickableButton : MonoBehaviour, IPointerClickHandler
  {
    public UnityEvent Event;

    public void OnPointerClick(PointerEventData eventData)
    {
      if (eventData.button == PointerEventData.InputButton.Right)
      {
        Event.Invoke();
      }
    }
  }
}
