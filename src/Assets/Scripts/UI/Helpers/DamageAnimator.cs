/*
 * A pooled floating damage number that follows an actor on screen. ShowDamageHeadline sets the
 * text, colour, crit flag, tracked transform and starting UI position, then activates the object.
 * Each Update places the number over the tracked transform, raises it and scales it with the
 * normal or crit curve. It returns the object to the pool once TimeBeforeDestroying passes, the
 * target is gone, or the target's screen position has moved more than CameraMovementForDisable
 * from where it started.
 */
using TMPro;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using UnityEngine;

namespace Assets.Scripts.UI.Helpers
{
  public class DamageAnimator : MonoBehaviour
  {
    public float TimeBeforeDestroying = 2f;
    public float AnimateTime = 0.5f;
    public float FlyHeight = 5f;
    public float FlyHeightCrit = 100f;
    public float CameraMovementForDisable = 64f;
    public Color TakingDamageColor = Color.red;
    public Color DealingDamageColor = Color.white;
    public Color CritDamageColor = Color.yellow;
    public TextMeshProUGUI DamageText;
    public AnimationCurve ScaleCurveNormal;
    public AnimationCurve ScaleCurveCrit;

    private Transform mTrackedTransform;
    private RectTransform mRectTransform;
    private float mInitialY;
    private float mInitialX;
    private float mTime;
    private bool mIsCrit = false;
    private Vector2 mInitialPosition;

    private void Start()
    {
      mInitialY = this.transform.localPosition.y;
      mInitialX = this.transform.localPosition.x;
      mRectTransform = GetComponent<RectTransform>();
    }

    public void ShowDamageHeadline(GameObject actor, WeaponComponent.AttackOutcome outcome, bool isSelected)
    {
      DamageText.text = outcome.DamageDone.ToString();
      HeadlineManagerComponent hmc = actor.GetComponent<HeadlineManagerComponent>();
      // Uses the headline manager's selection display root when present, otherwise the actor's own
      // transform.
      mTrackedTransform = hmc != null ? hmc.SelectionDisplay.RootTransform : actor.transform;

      if (outcome.DamageDone <= 0)
      {
        DamageText.color = DealingDamageColor;
      }
      else
      {
        // Zero or negative damage always uses the dealing colour. Otherwise a selected actor gets
        // the taking-damage colour even on a crit, then crits get the crit colour, and everything
        // else gets the dealing colour.
        DamageText.color = isSelected ? TakingDamageColor : outcome.IsCritical ? CritDamageColor : DealingDamageColor;
      }

      mTime = 0.0f;
      mRectTransform = GetComponent<RectTransform>();
      mInitialPosition = Services.UI.GetUILocationOfGameObject(mTrackedTransform);
      // Placed before localPosition is read, so mInitialY and mInitialX reflect the spawn spot
      // used as the baseline for the rise.
      mRectTransform.anchoredPosition = mInitialPosition;

      mInitialY = transform.localPosition.y;
      mInitialX = transform.localPosition.x;
      transform.localScale = Vector3.one;

      mIsCrit = outcome.IsCritical;
      gameObject.SetActive(true);
    }

    void Update()
    {
      Vector3 currentPos = transform.localPosition;

      mTime +=  Time.unscaledDeltaTime;
      // The Unity == on a destroyed transform also reads as null, so a destroyed target ends the
      // number too.
      if (mTime > TimeBeforeDestroying || mTrackedTransform == null)
      {
        Services.ObjectManager.ReturnObjectToPool(this.gameObject);
        mTrackedTransform = null;
        return;
      }

      Vector2 newPos = Services.UI.GetUILocationOfGameObject(mTrackedTransform);
      // Distance is measured from the spawn-time screen position. With the default 64, a camera
      // pan that shifts the target by more than 64 UI units removes the number.
      if (Vector2.Distance(newPos, mInitialPosition) > CameraMovementForDisable)
      {
        Services.ObjectManager.ReturnObjectToPool(this.gameObject);
        mTrackedTransform = null;
        return;
      }

      mRectTransform.anchoredPosition = newPos;

      // tDone goes past 1 after AnimateTime. Mathf.Lerp clamps, so the rise stops at full height.
      // With defaults at 0.25 s, tDone is 0.5 and the rise is 5 × 0.25 = 1.25, or 25 for a crit.
      float tDone = mTime / AnimateTime;

      float flyDist = Mathf.Lerp(0.0f, mIsCrit ? FlyHeightCrit : FlyHeight, tDone * tDone);
      float scaleAmount = mIsCrit ? ScaleCurveCrit.Evaluate(tDone) : ScaleCurveNormal.Evaluate(tDone);

      // The vertical offset is added to the y recorded at spawn, not to the current y.
      currentPos.y = mInitialY + flyDist;
      transform.localPosition = currentPos;

      transform.localScale = new Vector3(scaleAmount, scaleAmount, scaleAmount);
    }
  }
}
