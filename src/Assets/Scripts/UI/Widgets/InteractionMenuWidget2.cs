/*
 * Extends the interaction menu with paging, a back and a more button, and a middle panel naming
 * the target. ShowInteractions keeps the full list and a starting index, then SetUpButtons fills
 * one page of buttons from it. OnShowMore and OnBack move the starting index and rebuild the page
 * from the stored list, so ShowInteractions must run before either. Hide also turns off the extra
 * buttons and the panel, and Start in the base class calls it, so those fields must be assigned.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Service;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
  public class InteractionMenuWidget2 : InteractionMenuWidget
  {
    public GameObject BackMenuButton;
    public GameObject MoreMenuButton;
    [Header("Middle Panel")]
    public GameObject MiddlePanel;
    public Image MiddleIcon;
    public TextMeshProUGUI MiddleText;
    private int mStartingIndex;
    private int mNumVisibleButtons;
    private List<InteractionDefData> mCurrentInteractions;

    public override void Hide()
    {
      base.Hide();
      BackMenuButton.SetActive(false);
      MoreMenuButton.SetActive(false);
      MiddlePanel.SetActive(false);
    }

    public void ShowMoreInteractions(List<InteractionDefData> interactions)
    {
    }

    /// <summary>
    /// Button slot 0 is left for the back control when the page does not start at the first
    /// interaction.
    /// </summary>
    private void SetUpButtons(List<InteractionDefData> interactions)
    {
      int index = 0;
      if (mStartingIndex > 0)
      {
        BackMenuButton.SetActive(true);
        ++index;
      }
      // num3 is the exclusive end index into the list, not a count. If the page would not reach
      // the end, one more slot is given up for the more control. Example with 6 buttons and 10
      // interactions: the first page gets end 5 and fills items 0 to 4. Starting at 5, with slot 0
      // for back, the end is 5+6-1 = 10 and items 5 to 9 fill buttons 1 to 5.
      int num3 = (mStartingIndex + MenuButtons.Length) - index;
      if (num3 >= interactions.Count)
      {
        num3 = interactions.Count;
      }
      else
      {
        --num3;
        MoreMenuButton.SetActive(true);
      }
      for (int startingIndex = mStartingIndex; startingIndex < num3; ++startingIndex)
      {
        if (startingIndex >= interactions.Count)
        {
          Debug.LogWarning(
            "overflow in interaction menu. check your math");
          break;
        }
        MenuButtons[index].SetInteraction(interactions[startingIndex]);
        ++index;
        ++mNumVisibleButtons;
      }
    }

    public override void ShowInteractions(
      List<InteractionDefData> interactions,
      Vector3 showLocation)
    {
      Hide();
      mCurrentInteractions = interactions;
      mStartingIndex = 0;
      mNumVisibleButtons = 0;
      SetUpButtons(interactions);
      Vector3 vector3_1 = Services.UI.MainCamera.ScreenToViewportPoint(showLocation);
      Vector2 canvasSize = Services.UI.CanvasSize;
      Vector3 vector3_2 = new(vector3_1.x - 0.5f, vector3_1.y - 0.5f);
      // A lone button is placed at the raw pointer position. Only menus with more than one button
      // are clamped away from the screen edges.
      if (mNumVisibleButtons > 1)
      {
        vector3_2.x = Mathf.Clamp(vector3_2.x, -EdgeClipX, EdgeClipX);
        vector3_2.y = Mathf.Clamp(vector3_2.y, -EdgeClipY, EdgeClipY);
      }
      // Multiplying the Vector2 by the Vector2 scales each axis separately, giving the offset in
      // canvas units.
      Vector3 vector3_3 = canvasSize * (Vector2) vector3_2;
      ((RectTransform) transform).anchoredPosition = vector3_3;
      GlobalGameData.Instance.PlayUISound(OnShowMenu);
      IsShowing = true;
    }

    public void ShowInteractionTarget(Sprite icon, string targetName)
    {
      MiddleIcon.sprite = icon;
      MiddleText.text = targetName;
      MiddlePanel.SetActive(true);
    }

    public void OnShowMore()
    {
      // The first page shows length minus 1 items, because only the more slot is taken. Later
      // pages show length minus 2, because back and more both take a slot. The step forward
      // matches that.
      if (mStartingIndex <= 0)
        mStartingIndex += MenuButtons.Length - 1;
      else
        mStartingIndex += MenuButtons.Length - 2;
      Hide();
      SetUpButtons(mCurrentInteractions);
      IsShowing = true;
    }

    public void OnBack()
    {
      // Steps back by length minus 1 and clamps at 0, so the first page can always be reached.
      mStartingIndex -= MenuButtons.Length - 1;
      if (mStartingIndex < 0)
        mStartingIndex = 0;
      Hide();
      SetUpButtons(mCurrentInteractions);
      IsShowing = true;
    }
  }
}
