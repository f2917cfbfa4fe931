/*
 * Pairs a dialog option type with its button and label, remembering the label's starting text so a
 * reused dialog can put back the text and visibility a controller changed. SaveDefaultText must
 * run before Reset, or Reset writes null into the label.
 */
using System;
using System.ComponentModel;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  [Serializable]
  public class ButtonOptionPair
  {
    public ButtonOptionType Option;
    public Button LinkedButton;
    public TextMeshProUGUI ButtonText;
    [DefaultValue(true)]
    public bool DefaultEnabled = true;
    private string mDefaultText;

    public void SaveDefaultText()
    {
      if (!(this.ButtonText != (UnityEngine.Object) null))
        return;
      this.mDefaultText = this.ButtonText.text;
    }

    public void Reset()
    {
      if (this.ButtonText != (UnityEngine.Object) null)
        this.ButtonText.text = this.mDefaultText;
      this.LinkedButton.gameObject.SetActive(this.DefaultEnabled);
    }
  }
}
