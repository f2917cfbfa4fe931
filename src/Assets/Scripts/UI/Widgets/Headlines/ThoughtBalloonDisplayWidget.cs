/*
 * Shows a thought balloon icon over a tracked object and follows that object on the canvas each
 * frame. DisplayThoughtBalloon applies the definition's icon, background colour and overlay flag,
 * records the object id and transform, and activates the widget. A null object or a null
 * definition clears and hides it instead. Update positions the widget and scales it by camera
 * distance. It hides only the background while the object is behind the camera or in complete fog.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Headlines
{
  public class ThoughtBalloonDisplayWidget : MonoBehaviour
  {
    public Image Icon;

    public Image Background;

    public Image Overlay;

    public float ScaleMultiplier = 0.25f;

    public float MinScale = 1f;

    public float MaxScale = 2.25f;

    /// <summary>
    /// Property for checking the current displayed ThoughtBalloon definition
    /// 
    /// This is useful for determining whether or not we have a particular type of
    /// thought balloon being displayed.
    /// </summary>
    public ThoughtBalloonComponent.ThoughtBalloonDefinition ThoughtBalloonDefinition { get; private set; }

    private Transform mTrackedTransform;

    private long mObjectId;

    public void DisplayThoughtBalloon(GameObject obj, Transform trackedTransform, ThoughtBalloonComponent.ThoughtBalloonDefinition def)
    {
      if (obj == null)
      {
        ClearAndHide();
        return;
      }
      if (def == null)
      {
        ClearAndHide();
        return;
      }

      // ClearAndHide does not reset this property, so it keeps the last definition after the
      // widget hides.
      ThoughtBalloonDefinition = def;
      Icon.sprite = def.Icon;
      Background.color = def.BackgroundColor;
      Overlay.gameObject.SetActive(def.HasOverlaySymbol);
      mObjectId = Utils.GetObjectId(obj);
      mTrackedTransform = trackedTransform;

      RectTransform rectTransform = transform as RectTransform;
      rectTransform.localScale = Vector3.one;
      rectTransform.position = Vector3.zero;
      gameObject.SetActive(value: true);
    }

    private void ClearAndHide()
    {
      mObjectId = 0L;
      mTrackedTransform = null;
      gameObject.SetActive(value: false);
    }

    private void Update()
    {
      // If the tracked transform is gone or was never set, the widget hides itself on the next
      // frame.
      if (mTrackedTransform == null)
      {
        ClearAndHide();
        return;
      }

      Camera mainCamera = Services.UI.MainCamera;
      Vector3 viewportPoint = mainCamera.WorldToViewportPoint(mTrackedTransform.position);

      // Position and scale are still updated while the background is hidden, so the balloon is
      // already in place when it shows again.
      if (viewportPoint.z < 0f || Services.FogOfWar.IsInCompleteFog(mTrackedTransform.position))
      {
        Background.gameObject.SetActive(value: false);
      } else
      {
        Background.gameObject.SetActive(value: true);
      }

      Vector2 canvasSize = Services.UI.CanvasSize;
      ((RectTransform)transform).anchoredPosition = new Vector2((viewportPoint.x - 0.5f) * canvasSize.x, (viewportPoint.y - 0.5f) * canvasSize.y);

      // The distance is floored at 0.1 to keep the ratio finite. The ratio is clamped to
      // MinScale..MaxScale and then multiplied by ScaleMultiplier, as with the health bar.
      float distance = Mathf.Max(Vector3.Distance(mainCamera.transform.position, mTrackedTransform.position), 0.1f);
      float scale = Mathf.Clamp((float)Services.UI.CameraMovementScript.MaxZoomDistance / distance, MinScale, MaxScale) * ScaleMultiplier;
      Vector3 localScale = new Vector3(scale, scale, scale);
      Background.rectTransform.localScale = localScale;
    }
  }
}
