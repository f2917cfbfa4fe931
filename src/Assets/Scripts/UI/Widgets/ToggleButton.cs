/*
 * Two-state button visual: SetIsActive stores the state and, when a background image exists, swaps
 * between the colour captured in Awake and BackgroundColorDisabled, and between ActiveSprite and
 * DisabledSprite when ActiveSprite is set. Start applies OpenByDefault, which TabGroup sets from
 * its Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
  public class ToggleButton : MonoBehaviour
  {
    public bool OpenByDefault;

    public Image ToggleImage;

    public Sprite ActiveSprite;

    public Sprite DisabledSprite;

    public Color BackgroundColorDisabled = Color.clear;

    protected Image mBackgroundImage;

    private Color mInitialColor;

    private bool mIsActive;

    protected virtual void Awake()
    {
      mBackgroundImage = ToggleImage;
      // Fallback
      if (mBackgroundImage == null)
      {
        mBackgroundImage = GetComponent<Image>();
      }
      // With no image at all, the captured colour falls back to BackgroundColorDisabled and
      // SetIsActive changes only the flag.
      mInitialColor = (mBackgroundImage != null) ? mBackgroundImage.color : BackgroundColorDisabled;
    }

    protected virtual void Start()
    {
      SetIsActive(OpenByDefault);
    }

    public bool IsToggleActive()
    {
      return mIsActive;
    }

    public virtual void Toggle()
    {
      bool newState = !mIsActive;
      SetIsActive(newState);
    }

    public virtual void SetIsActive(bool shouldBeActive)
    {
      mIsActive = shouldBeActive;
      if (mBackgroundImage != null)
      {
        mBackgroundImage.color = shouldBeActive ? mInitialColor : BackgroundColorDisabled;
        if (ActiveSprite != null)
        {
          mBackgroundImage.sprite = shouldBeActive ? ActiveSprite : DisabledSprite;
        }
      }
    }
  }
}
