/*
 * Looping typewriter effect that shows one more character of FinalText each time more than
 * TimeForEachCharacter unscaled seconds pass. After the full text has shown for one interval, it
 * empties and starts over. For example, "Hi" at 1 s shows "", then "H", then "Hi", then "" again.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Helpers
{
  public class TextAnimator : MonoBehaviour
  {
    public float TimeForEachCharacter = 1f;
    public string FinalText;
    public TextMeshProUGUI TextField;

    private int mCurrentLength;
    private float mDeltaTime;

    private void OnEnable()
    {
      mCurrentLength = 0;
      mDeltaTime = 0f;
    }

    void Update()
    {
      mDeltaTime += Time.unscaledDeltaTime;
      if (mDeltaTime > TimeForEachCharacter)
      {
        mCurrentLength++;
        if (mCurrentLength > FinalText.Length)
        {
          mCurrentLength = 0;
        }
        mDeltaTime = 0f;
      }
      TextField.text = FinalText.Substring(0, mCurrentLength);
    }
  }
}
