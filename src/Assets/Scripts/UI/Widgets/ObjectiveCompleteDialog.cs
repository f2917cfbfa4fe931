/*
 * Plays a short banner when an objective is completed: two lines fill in, then the objective name
 * appears, then the dialog closes itself. Each new call stops the running animation first, so
 * banners do not overlap.
 */
using System.Collections;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.UI.Widgets.Dialog;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
  public class ObjectiveCompleteDialog : MonoBehaviour, IDialog
  {
    public float AnimateInSpeed = 1f;
    public float DisplaySeconds = 3f;
    public Image LineLeft;
    public Image LineRight;
    public TextMeshProUGUI ObjectiveText;
    public AudioClip SoundToPlay;
    private Coroutine mDisplayingCoroutine;

    public DialogManager.Layer Layer => DialogManager.Layer.OverheadPopup;

    public void Close() => gameObject.SetActive(false);

    public void Show() => gameObject.SetActive(true);

    private void OnDestroy() => StopDisplaying();

    private void StopDisplaying()
    {
      if (mDisplayingCoroutine == null)
        return;
      StopCoroutine(mDisplayingCoroutine);
      mDisplayingCoroutine = null;
    }

    public void AnimateInForObjective(ObjectiveTracker tracker)
    {
      StopDisplaying();
      ObjectiveText.text = tracker.Tuning.GetLocalizedName();
      // The text stays hidden until the lines finish filling.
      ObjectiveText.enabled = false;
      LineLeft.fillAmount = 0.0f;
      LineRight.fillAmount = 0.0f;
      Show();
      mDisplayingCoroutine = StartCoroutine(AnimateIn(tracker));
    }

    private IEnumerator AnimateIn(ObjectiveTracker tracker)
    {
      GlobalGameData.Instance.PlayUIJingle(SoundToPlay);
      float fillAmount = 0.0f;
      while (fillAmount < 1f)
      {
        // Unscaled time keeps the animation running while the game is paused. At speed 1 the fill
        // takes about one real second, and at speed 2 about half a second.
        fillAmount += Time.unscaledDeltaTime * AnimateInSpeed;
        LineLeft.fillAmount = fillAmount;
        LineRight.fillAmount = fillAmount;
        yield return null;
      }
      ObjectiveText.enabled = true;
      // The wait is also in real time before the dialog closes.
      yield return new WaitForSecondsRealtime(DisplaySeconds);
      Close();
    }
  }
}
