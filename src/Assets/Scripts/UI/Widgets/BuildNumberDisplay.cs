/*
 * Builds the text Utils.BuildInfo.Version + "_" + a short platform tag: "Win" or "Mac", for both
 * the editor and the player on that OS, and "???" otherwise. At Start, the attached
 * TextMeshProUGUI shows that text prefixed with "Build ". The method is static, so bug reports can
 * call it without an instance.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets
{
    public class BuildNumberDisplay : MonoBehaviour
    {
        void Start()
        {
            TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
            text.text = "Build " + GetBuildAndPlatformString();
        }

        public static string GetBuildAndPlatformString()
        {
            string platform = "???";
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    platform = "Win";
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    platform = "Mac";
                    break;
            }

            return Utils.BuildInfo.Version + "_" + platform;
        }
    }
}
