/*
 * Keeps named tooltip fields in step with localized strings. Awake finds the TooltipTrigger and
 * subscribes each LocField to its string's change event. That event writes the localized text into
 * the tooltip under the field's Name. OnDestroy unsubscribes every field. Without a TooltipTrigger
 * nothing subscribes, and OnDestroy skips unsubscribing.
 */
using UnityEngine;
using UnityEngine.Localization;
using ModelShark;
using System;

namespace Assets.Scripts.UI.Helpers
{
  [DisallowMultipleComponent]
  public class LocalizedTooltipText : MonoBehaviour
  {
    [Serializable]
    public class LocField
    {
      public string Name;
      public LocalizedString Text;

      private TooltipTrigger mTooltip;

      public LocField(string name, LocalizedString text)
      {
        Name = name;
        Text = text;
      }

      public void StartLocalizing(TooltipTrigger tooltip)
      {
        mTooltip = tooltip;
        // Adding a handler makes the localization system load the string and report it, so the
        // first text also arrives through UpdateText.
        Text.StringChanged += UpdateText;
      }

      public void StopLocalizing()
      {
        mTooltip = null;
        Text.StringChanged -= UpdateText;
      }

      private void UpdateText(string locText)
      {
        // Name is the tooltip field key that receives the text.
        mTooltip.SetText(Name, locText);
      }
    }

    public LocField[] LocalizedFields;

    private TooltipTrigger mTooltip;

    private void Awake()
    {
      mTooltip = GetComponent<TooltipTrigger>();
      if (mTooltip != null)
      {
        foreach (LocField fields in LocalizedFields)
        {
          fields.StartLocalizing(mTooltip);
        }
      }
    }

    private void OnDestroy()
    {
      if (mTooltip != null)
      {
        foreach (LocField fields in LocalizedFields)
        {
          fields.StopLocalizing();
        }
      }
    }
  }
}
