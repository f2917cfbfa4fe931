/*
 * Each frame, reads an expiry time in ticks from another UI Text and shows the time left until it.
 * The time left is measured against the alarm service's last update time and formatted as a time
 * string. When that time has been reached or passed, ZeroTimeRemainingText is shown instead.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Helpers
{
  public class TimeTicker : MonoBehaviour
  {
    public TextMeshProUGUI TextField;
    public string ZeroTimeRemainingText = "--";
    public Text ExpireTime64Text;
    public bool StopAtZero = true;

    private long mExpireTime = -1;

    private void Update()
    {
      try 
      { 
        // A missing or non-numeric value becomes -1, and any non-positive value leaves TextField
        // as it was.
        mExpireTime = long.Parse(ExpireTime64Text.text); 
      }
      catch (Exception)
      { 
        mExpireTime = -1;
      }

      if (mExpireTime > 0)
      {
        long remainingTime = mExpireTime - Services.AlarmService.LastUpdateTimeTicks;
        if (remainingTime > 0)
        {
          TextField.text = FormattedDate.GetTimeStringNoAlloc(remainingTime);
        }
        else
        {
          TextField.text = ZeroTimeRemainingText;
        }
      }
    }
  }
}
