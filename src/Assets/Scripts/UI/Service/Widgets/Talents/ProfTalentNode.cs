/*
 * Drives one node of a profession talent tree. It shows the talent icon, a "current/max" rank
 * label, button and label colours, and tooltip text with any unmet prerequisite. Clicking raises
 * the talent's rank on the profession component that the owning tree displays, then redraws this
 * node. SetOwner must run before any click or UpdateVisuals call, because both read the owner. The
 * context menu methods lay out the arrow graphic in the editor, either above the node or to its
 * left or right.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Talents {
  public class ProfTalentNode : MonoBehaviour {
    public TextMeshProUGUI RankText;
    public Image Icon;
    public Button ClickedButton;
    public Image Arrow;
    public TooltipTrigger Tooltip;
    public TalentDefinition TalentDef;

    [Header("Arrows")]
    public Vector2 ArrowSizeSingle;
    public Vector2 ArrowSizeMultiple;
    public Vector2 ArrowPositionSingle;
    public Vector2 ArrowPositionMultiple;
    public Sprite ArrowSingle;
    public Sprite ArrowMultiple;

    [Header("Colors")]
    public Color RankTextColorNoPointsLeft;
    public Color RankTextColorAvailable;
    public Color RankTextColorMax;
    public Color RankTextColorNotAvailable;

    [Header("Error strings")]
    public LocalizedString NoPreqTalent;
    public LocalizedString NotEnoughRanksTalent;
    public LocalizedString NotTotalPoints;
    
    private TalentTreeWidget mOwner;

    [ContextMenu("Update From Talent")]
    public void UpdateFromTalent() {
      Icon.sprite = TalentDef.Icon;
      RankText.text = TalentDef.MaxRank.ToString();
    }

    [ContextMenu("Make Arrow Above")]
    public void MakeArrowSingle() {
      Arrow.rectTransform.sizeDelta = ArrowSizeSingle;
      Arrow.rectTransform.anchoredPosition = ArrowPositionSingle;
      Arrow.sprite = ArrowSingle;
    }

    [ContextMenu("Make Arrow Left")]
    public void MakeArrowLeft() {
      Arrow.rectTransform.sizeDelta = ArrowSizeMultiple;
      // The X position is mirrored and, together with the 180 degree Y rotation below, this flips
      // the same multiple-arrow sprite to point the other way.
      Arrow.rectTransform.anchoredPosition = new Vector2(ArrowPositionMultiple.x * -1, ArrowPositionMultiple.y);
      Arrow.rectTransform.rotation = Quaternion.Euler(0, 180, 0);
      Arrow.sprite = ArrowMultiple;
    }

    [ContextMenu("Make Arrow Right")]
    public void MakeArrowRight() {
      Arrow.rectTransform.sizeDelta = ArrowSizeMultiple;
      Arrow.rectTransform.anchoredPosition = ArrowPositionMultiple;
      Arrow.sprite = ArrowMultiple;
    }

    private void Awake() {
      ClickedButton.onClick.AddListener(OnButtonClicked);
    }

    private void OnButtonClicked() {
      // A click does nothing while the owner has no profession component displayed.
      if (null != mOwner.Displayed) {
        TalentDef.IncreaseRank(mOwner.Displayed);
        // Only this node is redrawn here. The other nodes and the points label refresh through the
        // owning tree.
        UpdateVisuals();
      }
    }

    public void SetOwner(TalentTreeWidget owner) {
      mOwner = owner;
    }

    /// <summary>
    /// Checks the prerequisite talent rank first and then the total ranks spent, and returns the
    /// first failure. A prerequisite rank of 1 or less gives the "no prerequisite" message. With
    /// PreReqRank 3 and only 2 ranks owned, it gives the "not enough ranks" message filled with the
    /// talent name and 3.
    /// </summary>
    public bool ArePrereqsMet(ProfessionComponent profComp, out string error) {
      if (TalentDef.PreReqTalent != null
          && profComp.GetTalentRank(TalentDef.PreReqTalent.AssetPath) < TalentDef.PreReqRank) {
        LocalizedString iError = (TalentDef.PreReqRank <= 1) ? NoPreqTalent : NotEnoughRanksTalent;
        error = Localization.LocalizeError(iError, TalentDef.PreReqTalent.GetLocalizedName(), TalentDef.PreReqRank);
        return false;
      }

      // A RequiredTotalTalentsSpent of zero or less turns this check off.
      if (TalentDef.RequiredTotalTalentsSpent > 0
          && profComp.GetTotalTalentRanks() < TalentDef.RequiredTotalTalentsSpent) {
        error = Localization.LocalizeError(NotTotalPoints, TalentDef.RequiredTotalTalentsSpent);
        return false;
      }
      error = null;
      return true;
    }

    public void UpdateVisuals() {
      // With no definition or no displayed component, the node is greyed out and disabled. The
      // tooltip and rank text are left as they were.
      if (this.TalentDef == null || mOwner.Displayed == null) {
        this.ClickedButton.interactable = false;
        this.Icon.material = GlobalGameData.Tuning.UIGrayscaleMaterial;
        this.RankText.color = RankTextColorNotAvailable;
        this.ClickedButton.image.color = RankTextColorNotAvailable;
        this.Arrow.material = GlobalGameData.Tuning.UIGrayscaleMaterial;
        return;
      }

      bool pointsLeft = mOwner.Displayed.HasTalentPointsAvailable();
      string PreReqRankError;
      bool preReqMet = ArePrereqsMet(mOwner.Displayed, out PreReqRankError);

      string talentDescription = TalentDef.GetLocalizedDescription();
      if (PreReqRankError != null) {
        talentDescription = talentDescription + "\n" + PreReqRankError;
      }

      Tooltip.SetText("TitleText", TalentDef.GetLocalizedName());
      Tooltip.SetText("BodyText", talentDescription);
      Icon.material = preReqMet ? Icon.defaultMaterial : GlobalGameData.Tuning.UIGrayscaleMaterial;
      Arrow.material = preReqMet ? Icon.defaultMaterial : GlobalGameData.Tuning.UIGrayscaleMaterial;
      // When prerequisites are unmet the rank shows as 0, whatever rank is stored.
      int currentRank = preReqMet ? mOwner.Displayed.GetTalentRank(TalentDef.AssetPath) : 0;
      // For example, rank 2 of 3 with points left and prerequisites met is clickable. At 3 of 3,
      // or with no points left, it is not.
      this.ClickedButton.interactable = pointsLeft && preReqMet && currentRank < TalentDef.MaxRank;

      this.ClickedButton.image.color = preReqMet
          ? (currentRank < TalentDef.MaxRank
              ? Color.white
              : RankTextColorMax)
          : RankTextColorNotAvailable;

      // Reaching max rank takes precedence over the other colours. Because currentRank is 0 when
      // prerequisites fail, this branch normally applies only to met prerequisites.
      if (currentRank >= TalentDef.MaxRank) {
        this.RankText.color = RankTextColorMax;
      } else if (!preReqMet) {
        this.RankText.color = RankTextColorNotAvailable;
      } else if (preReqMet && !pointsLeft) {
        this.RankText.color = RankTextColorNoPointsLeft;
      } else {
        this.RankText.color = RankTextColorAvailable;
      }

      this.RankText.text = currentRank + "/" + TalentDef.MaxRank;
    }
  }
}
