/*
 * Shows a health bar on the UI canvas over a tracked object and keeps it there every frame.
 * DisplayHealthForObject checks that the object has a started MotiveComponent with a positive
 * maximum health. If it does, it stores the object id, the tracked transform and the health
 * motive, runs Update once and then activates the widget. If any check fails, ClearAndHide wipes
 * that state and hides the widget. Each frame Update projects the tracked position into the
 * viewport and tints the foreground by the faction's reaction to the player. It sizes the bar by
 * maximum health, fills it by current health and scales it by camera distance.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Widgets.Headlines
{
  public class HealthDisplayWidget : MonoBehaviour
  {

    public Image Foreground;

    public Image Background;

    public int HealthSegmentWidth = 20;

    public int HealthSegmentHeight = 50;

    /// <summary>
    /// This width is added to both the background and the foreground, so the foreground keeps this
    /// minimum width even at zero health.
    /// </summary>
    public int TwoHealthPixelWidth = 3;

    public float ScaleMultiplier = 0.25f;

    public float MinScale = 1f;

    public float MaxScale = 2.25f;

    private MotiveIntensityPair mHealthMotive;

    private Transform mTrackedTransform;

    private long mObjectId;

    public void DisplayHealthForObject(GameObject obj, Transform trackedTransform)
    {
      if (obj == null)
      {
        ClearAndHide();
        return;
      }
      MotiveComponent motiveComponent = obj.GetComponent<MotiveComponent>();
      if (motiveComponent == null || !motiveComponent.IsStarted)
      {
        ClearAndHide();
        return;
      }
      MotiveIntensityPair motiveData = motiveComponent.GetMotiveData(Motive.HEALTH);
      // A maximum of zero or less is rejected here, so the division in Update does not start from
      // a zero maximum.
      if (motiveData == null || motiveData.MaxValueWithOverride <= 0f)
      {
        ClearAndHide();
        return;
      }
      mObjectId = Utils.GetObjectId(obj);
      mTrackedTransform = trackedTransform;
      mHealthMotive = motiveData;
      RectTransform rectTransform = transform as RectTransform;
      rectTransform.localScale = Vector3.one;
      rectTransform.position = Vector3.zero;
      // Update runs before activation so that the first visible frame already has the right
      // position and size.
      Update();
      gameObject.SetActive(value: true);
    }

    private void ClearAndHide()
    {
      mObjectId = 0L;
      mHealthMotive = null;
      mTrackedTransform = null;
      gameObject.SetActive(value: false);
    }

    private void Update()
    {
      if (mTrackedTransform == null || mHealthMotive == null)
      {
        ClearAndHide();
        return;
      }
      Camera mainCamera = Services.UI.MainCamera;
      Vector3 viewportPoint = mainCamera.WorldToViewportPoint(mTrackedTransform.position);
      // A negative z means the point is behind the camera. Only the background is hidden and the
      // widget stays active, so the bar comes back once the object is in front again.
      if (viewportPoint.z < 0f)
      {
        Background.gameObject.SetActive(value: false);
        return;
      }
      Background.gameObject.SetActive(value: true);
      Vector2 canvasSize = Services.UI.CanvasSize;
      ((RectTransform) transform).anchoredPosition = new Vector2((viewportPoint.x - 0.5f) * canvasSize.x, (viewportPoint.y - 0.5f) * canvasSize.y);
      Foreground.color = Services.Factions.GetFactionReactionColor(Services.Factions.PlayerFactionType, Services.Factions.GetFaction(mObjectId));
      // There is one segment per 10 health, rounded up. A maximum of 25 gives 3 segments, so the
      // width is 3 * 20 + 3 = 63.
      float barWidth = Mathf.CeilToInt(mHealthMotive.MaxValueWithOverride / 10f) * HealthSegmentWidth + TwoHealthPixelWidth;
      Background.rectTransform.sizeDelta = new Vector2(barWidth, HealthSegmentHeight);
      float healthFraction = mHealthMotive.Value / mHealthMotive.MaxValueWithOverride;
      // Only the segment area is scaled by health. For example, a width of 63 with 10 of 25 health
      // gives 60 * 0.4 + 3 = 27.
      float foregroundWidth = (barWidth - TwoHealthPixelWidth) * healthFraction + TwoHealthPixelWidth;
      Foreground.rectTransform.sizeDelta = new Vector2(foregroundWidth, HealthSegmentHeight);
      Foreground.fillAmount = healthFraction;
      // The distance is floored at 0.1 so the ratio below stays finite when the camera sits on the
      // object.
      float distance = Mathf.Max(Vector3.Distance(mainCamera.transform.position, mTrackedTransform.position), 0.1f);
      // For example, a MaxZoomDistance of 40 at distance 20 gives a ratio of 2, which lies inside
      // 1 to 2.25. Multiplied by 0.25, the scale is 0.5.
      float scale = Mathf.Clamp((float) Services.UI.CameraMovementScript.MaxZoomDistance / distance, MinScale, MaxScale) * ScaleMultiplier;
      Vector3 localScale = new Vector3(scale, scale, scale);
      Background.rectTransform.localScale = localScale;
    }
  }
}
