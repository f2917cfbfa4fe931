/*
 * Plays a UI clip through the global game data, either on pointer down or through the button's
 * onClick. In pointer-down mode, a present but non-interactable button stays silent. In click
 * mode, the Button fires onClick only when interactable. IsJingle sends the clip to the jingle
 * player instead of the sound player.
 */
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Helpers
{
  public class UISoundPlayer : MonoBehaviour, IPointerDownHandler
  {
    public AudioClip SoundClip;
    public bool IsJingle = false;
    public bool UsePointerDown = true;

    private Button mButton;

    public void Awake()
    {
      mButton = GetComponent<Button>();
      // Decided once in Awake, so changing UsePointerDown later does not add or remove this
      // listener.
      if(!UsePointerDown && mButton != null)
        mButton.onClick.AddListener(PlaySound);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      if (UsePointerDown)
      {
        if (mButton == null || mButton.interactable)
          PlaySound();
      }
    }

    private void PlaySound()
    {
      // Returns silently when there is no global instance.
      if (GlobalGameData.Instance == null)
      {
        return;
      }

      if (IsJingle)
      {
        GlobalGameData.Instance.PlayUIJingle(SoundClip);
      }
      else
      {
        GlobalGameData.Instance.PlayUISound(SoundClip);
      }
    }
  }
}
