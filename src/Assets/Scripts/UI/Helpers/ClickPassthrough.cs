/*
 * Forwards a click on this object to other controls. If BaseItem is set, it is selected and its
 * onClick is invoked. If BaseGO is set, the click is passed to BaseGO's IPointerClickHandler and
 * its Button, if any, is selected. Both run when both are assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Helpers
{
  public class ClickPassthrough : MonoBehaviour, IPointerClickHandler
  {
    [Header("This one takes priority")]
    public Button BaseItem;
    [Header("Only set if baseItem is null")]
    public GameObject BaseGO;

    public void OnPointerClick(PointerEventData eventData)
    {
      if(BaseItem != null)
      {
        BaseItem.Select();
        BaseItem.onClick.Invoke();
      }
      if(BaseGO != null)
      {
        // BaseGO must carry a component implementing IPointerClickHandler; otherwise GetComponent
        // returns null and this call throws.
        BaseGO.GetComponent<IPointerClickHandler>().OnPointerClick(eventData);

        Button but = BaseGO.GetComponent<Button>();
        if(but != null)
        {
          but.Select();
        }
      }
    }
  }
}
