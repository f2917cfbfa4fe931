/*
 * Bobs this object up/down and/or left/right around its rest position using unscaled time, so it
 * keeps moving while the time scale is 0. Start records the rest position, taking it from
 * anchoredPosition when Use2DRect is set. Each Update lerps an offset across a one-second cycle
 * and writes it back. OnEnable restarts the cycle and restores the configured amplitudes.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Helpers
{
  public class BounceAnimator : MonoBehaviour
  {
    public float BounceAmount = 4.0f;
    public float BounceAmountHorizontal = 4.0f;
    public bool AnimateUpDown = true;
    public bool AnimateLeftRight = false;
    public bool Use2DRect = false;

    private Transform transformToUpdate;
    private Vector3 mInitialLocalPos;
    private float mTime;
    private float mBounceAmount;
    private float mBounceAmountHorizontal;
    private RectTransform rectTransform;

    private void Start()
    {
      mInitialLocalPos = transform.localPosition;
      if (Use2DRect)
      {
        rectTransform = GetComponent<RectTransform>();
        Vector2 anchoredPos = rectTransform.anchoredPosition;
        mInitialLocalPos = new Vector3(anchoredPos.x, anchoredPos.y, 0.0f);
      }
    }

    private void OnEnable()
    {
      mTime = 0.0f;
      mBounceAmount = BounceAmount;
      mBounceAmountHorizontal = BounceAmountHorizontal;
    }

    void Update()
    {
      Vector3 currentPos = transform.localPosition;
      if (Use2DRect)
      {
        // The Vector2 converts to a Vector3 with z set to 0.
        currentPos = rectTransform.anchoredPosition;
      }

      mTime += Time.unscaledDeltaTime;
      // After the first second, the vertical amplitude becomes -0.8 × BounceAmount and stays
      // there. With BounceAmount 4, the first cycle runs from -4 to 4 and later cycles run from
      // 3.2 to -3.2. Each cycle snaps back to its start value, and the horizontal amplitude is
      // never changed.
      if (mTime > 1.0f)
      {
        mTime = 0.0f;
        mBounceAmount = -BounceAmount * 0.8f;
      }

      float bounceY = Mathf.Lerp(-mBounceAmount, mBounceAmount, mTime);
      float bounceX = Mathf.Lerp(-mBounceAmountHorizontal, mBounceAmountHorizontal, mTime);

      if (AnimateUpDown)
      {
        currentPos.y = mInitialLocalPos.y + bounceY;
      }

      if (AnimateLeftRight)
      {
        currentPos.x = mInitialLocalPos.x + bounceX;
      }

      if (Use2DRect)
      {
        rectTransform.anchoredPosition = currentPos;
      }
      else
      {
        transform.localPosition = currentPos;
      }
    }
  }
}
