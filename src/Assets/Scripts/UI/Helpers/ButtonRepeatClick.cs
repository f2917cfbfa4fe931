/*
 * While the pointer is held down on this object, invokes the linked button's onClick once per
 * frame, so the click rate follows the frame rate. Releasing the pointer stops it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Helpers
{
  public class ButtonRepeatClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
  {
    public Button LinkedButton;

    private bool mButtonDown;

    public void OnPointerDown(PointerEventData eventData)
    {
      mButtonDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      mButtonDown = false;
    }

    private void Update()
    {
      if(mButtonDown)
      {
        // Invoking onClick directly runs its listeners whether or not the button is interactable.
        LinkedButton.onClick.Invoke();
      }
    }

  }
}
