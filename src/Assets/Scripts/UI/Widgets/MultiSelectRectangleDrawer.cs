/*
 * Draws a drag-selection rectangle in one of two ways. One is a UI Image sized in canvas space
 * from two screen points. The other is a world-space sprite laid flat on the ground and turned to
 * the camera's yaw. GetSize and GetCenter read from the UI image whenever one is assigned,
 * otherwise from the sprite state stored by the last camera-relative draw.
 */
using Assets.Scripts.Service;


namespace Assets.Scripts.UI.Widgets
{
  using UnityEngine;
  using UnityEngine.UI;

  public class MultiSelectRectangleDrawer : MonoBehaviour
  {
    [SerializeField]
    private SpriteRenderer m_RectangleSpriteRenderer;
    public Image RectangleUIImage;
    private Vector3 mTopLeft = Vector3.zero;
    private Vector3 mRotatedCenter = Vector3.zero;

    public void DrawRectangleInScreenSpace(Vector3 point1, Vector3 point2)
    {
      if (RectangleUIImage == null)
        return;
      
      var worldToUIPos1 = Services.UI.GetUIPositionFromScreenPos(point1);
      var worldToUIPos2 = Services.UI.GetUIPositionFromScreenPos(point2);
      
      RectangleUIImage.color = GlobalGameData.Tuning.FriendlyFactionColor;

        // Calculate the rectangle's position and size
      RectTransform rectTransform = RectangleUIImage.rectTransform;
      // The midpoint and absolute differences let the two points be any opposite corners, dragged
      // in any direction.
      rectTransform.anchoredPosition = (worldToUIPos1 + worldToUIPos2) / 2f;
      float width = Mathf.Abs(worldToUIPos2.x - worldToUIPos1.x);
      float height = Mathf.Abs(worldToUIPos2.y - worldToUIPos1.y);
        
      rectTransform.sizeDelta = new(width, height);
      gameObject.SetActive(true);
    }

    public void DrawRectangleRelativeToCamera(Vector3 point1, Vector3 point2)
    {
      if (m_RectangleSpriteRenderer == null)
        return;
      float left, top, right, bottom;
      var cameraTransform = Services.UI.MainCamera.transform;
      // Only the camera's yaw is kept, so the frame stays level with the ground whatever the
      // pitch.
      Quaternion rotation = Quaternion.Euler(0, cameraTransform.eulerAngles.y, 0);
      Matrix4x4 transformationMatrix = Matrix4x4.TRS(cameraTransform.position, rotation, Vector3.one);
      Matrix4x4 worldToCameraMatrix = transformationMatrix.inverse;
      // Both points are multiplied by the inverse matrix so that x and z follow the camera's right
      // and forward axes and can be sorted.
      var targetPoint = worldToCameraMatrix * point2;
      var currentPoint = worldToCameraMatrix * point1;

      if (currentPoint.x < targetPoint.x)
      {
        left = currentPoint.x;
        right = targetPoint.x;
      }
      else
      {
        left = targetPoint.x;
        right = currentPoint.x;
      }

      // Top is the larger z, the side further along the camera's forward axis.
      if (currentPoint.z > targetPoint.z)
      {
        top = currentPoint.z;
        bottom = targetPoint.z;
      }
      else
      {
        top = targetPoint.z;
        bottom = currentPoint.z;
      }

      // The ground height comes from point1 only. It is rounded by TerrainService and raised 0.05
      // to sit just above the surface.
      var height = TerrainService.RoundHeight(point1.y) + 0.05f;
      mTopLeft = new(left, height, top);
      var transform = this.transform;
      m_RectangleSpriteRenderer.enabled = true;
      m_RectangleSpriteRenderer.color = GlobalGameData.Tuning.FriendlyFactionColor;
      m_RectangleSpriteRenderer.size = new(right - left, top - bottom);
      Vector3 center = new(left + m_RectangleSpriteRenderer.size.x / 2, height + 0.5f, top - m_RectangleSpriteRenderer.size.y / 2);
      // The centre is stored 0.5 higher than the corner and mapped back through the same matrix.
      mRotatedCenter = transformationMatrix * center;
      transform.position = transformationMatrix * mTopLeft;
      transform.rotation = rotation;
    }

    public Vector2 GetSize()
    {
      // The UI image takes precedence whenever it is assigned.
      return RectangleUIImage != null ? RectangleUIImage.rectTransform.sizeDelta : m_RectangleSpriteRenderer.size;
    }

    public Vector3 GetCenter()
    {
      return RectangleUIImage != null ? RectangleUIImage.rectTransform.position : mRotatedCenter;
    }

    /// <summary>
    /// The GameObject is deactivated only when a UI image exists. Sprite mode just disables the
    /// renderer.
    /// </summary>
    public void ResetAndHide()
    {
      if (m_RectangleSpriteRenderer != null)
      {
        m_RectangleSpriteRenderer.enabled = false;
      }

      if (RectangleUIImage != null)
      {
        gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Returns the corner in the yaw-aligned frame, before the matrix mapped it to the transform's
    /// position.
    /// </summary>
    public Vector3 GetTopLeft()
    {
      return mTopLeft;
    }
  }
}
