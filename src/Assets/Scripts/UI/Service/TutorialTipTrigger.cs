/*
 * Unity component that only holds a tip identifier and a tooltip trigger reference, with no
 * behavior of its own.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
  public class TutorialTipTrigger : MonoBehaviour
  {
    public string      TipId;
    public ModelShark.TooltipTrigger Trigger;
  }
}
