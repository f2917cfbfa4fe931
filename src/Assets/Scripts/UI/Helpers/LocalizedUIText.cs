/*
 * Fills the TextMeshProUGUI on this object from a LocalizedString, once at Awake and again
 * whenever the localized value changes. SetToLocalizedText lets callers append a suffix.
 */
using UnityEngine;
using Assets.Scripts.Service;
using TMPro;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.Helpers
{
  [DisallowMultipleComponent]
  public class LocalizedUIText : MonoBehaviour
  {
    public LocalizedString Text;

    private void Awake()
    {
      SetToLocalizedText();
      Text.StringChanged += OnLocChanged;
    }

    private void OnDestroy()
    {
      Text.StringChanged -= OnLocChanged;
    }

    private void OnLocChanged(string newString)
    {
      // Looked up on every call; without the component the text is dropped.
      TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
      if (text != null)
      {
        text.text = newString;
      }
    }

    public void SetToLocalizedText(string suffix = null)
    {
      // The suffix lasts only until the next StringChanged, which writes the plain string. For
      // example, "Level" plus " 3" shows "Level 3" until the locale changes.
      OnLocChanged(Localization.LocalizeString(Text) + (suffix != null ? suffix : string.Empty));
    }
  }
}
