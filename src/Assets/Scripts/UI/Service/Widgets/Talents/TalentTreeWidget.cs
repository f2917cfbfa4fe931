/*
 * Hosts a profession talent tree. It keeps the profession component being displayed, shows the
 * talent points remaining, and redraws every child node. The Nodes array is filled through the
 * editor context menu, and Awake hands each node this widget as its owner. SetDisplayedProfComp
 * runs Awake itself if Unity has not yet called it, so the nodes have an owner before they are
 * drawn. Profession change events trigger a full redraw.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Talents {
  public class TalentTreeWidget : MonoBehaviour, IGlobalEventHandler {
    public TextMeshProUGUI PointsRemainingText;
    public LocalizedString PointsRemaining;
    public ProfessionComponent Displayed { get; private set; }
    public ProfTalentNode[] Nodes;

    private bool mAwoke;

    [ContextMenu("Update Nodes")]
    public void UpdateChildNodes() {
      Nodes = GetComponentsInChildren<ProfTalentNode>();
    }

    private void Awake() {
      mAwoke = true;
      for (int iNode = 0; iNode < Nodes.Length; ++iNode) {
        Nodes[iNode].SetOwner(this);
      }
    }

    private void Start() {
      Services.EventsManager.AddListener(GlobalEventType.kProfessionInfoChanged, gameObject);
      Services.EventsManager.AddListener(GlobalEventType.kProfLevelOrTalentsChanged, gameObject);
    }


    public void SetDisplayedProfComp(ProfessionComponent profComp) {
      if (!mAwoke) {
        Awake();
        mAwoke = true;
      }
      Displayed = profComp;
      UpdateAllVisuals();
    }

    public int GetRemainingPoints() {
      int pointsUsed = Displayed.GetTotalTalentRanks();
      // Remaining points are the aspired level minus the ranks already spent. Level 5 with 3 ranks
      // spent leaves 2, and overspending gives a negative value.
      return Displayed.AspiredLevel - pointsUsed;
    }

    public void UpdateAllVisuals() {
      int remainingPoints = GetRemainingPoints();
      var test = Localization.LocalizeString(PointsRemaining, remainingPoints);
      // Zero or negative remaining points are shown wrapped as an error string.
      this.PointsRemainingText.text = remainingPoints <= 0
          ? Localization.WrapErrorString(test)
          : test;

      for (int i = 0; i < Nodes.Length; ++i) {
        Nodes[i].UpdateVisuals();
      }
    }


    #region - Events -

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData) {
      // Events are ignored while the widget is inactive or nothing is displayed, since
      // GetRemainingPoints reads Displayed.
      if (isActiveAndEnabled
          && null != Displayed) {
        UpdateAllVisuals();
      }
    }

    #endregion
  }
}
