/*
 * Connects animation state behaviours to gameplay code and keeps a short debug history for one
 * animator. State behaviours call AnimEvent with an event id, which is forwarded to every callback
 * registered through AddEventCallback. When ShouldLogEntries is on, Update adds a snapshot
 * whenever the base layer state changes and AddAnimLog adds one per requested state, both capped
 * at MaxLogEntries by dropping the oldest; GetDebugLog renders them as text.
 */
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Assets.Scripts.Animation
{
  [DisallowMultipleComponent]
  public class AnimatorHandler : MonoBehaviour
  {
    public GameObject Owner;
    public Animator TargetAnimator;
    private List<AnimatorHandler.LogEntry> mLogEntries = new List<AnimatorHandler.LogEntry>();
    public int MaxLogEntries = 10;
    private int mLastStateHash;
    public bool ShouldLogEntries;
    private AnimatorHandler.AnimEventCallback mCallbacks;

    public void AddAnimLog(string requestedState)
    {
      if ((Object) this.TargetAnimator == (Object) null || !this.ShouldLogEntries)
        return;
      this.mLogEntries.Add(new AnimatorHandler.LogEntry(this.TargetAnimator)
      {
        EventStr = requestedState
      });
      // Only one entry is removed per add, so with MaxLogEntries 10 the eleventh add drops the
      // first entry and keeps ten.
      if (this.mLogEntries.Count <= this.MaxLogEntries)
        return;
      this.mLogEntries.RemoveAt(0);
    }

    public string GetDebugLog()
    {
      StringBuilder stringBuilder = new StringBuilder();
      foreach (AnimatorHandler.LogEntry mLogEntry in this.mLogEntries)
      {
        stringBuilder.AppendFormat("[{0} {1}]{2} ", (object) mLogEntry.TimeStamp, (object) this.TargetAnimator.ResolveHash(mLogEntry.StateInfo.shortNameHash), (object) mLogEntry.EventStr);
        foreach (string parameterValue in mLogEntry.ParameterValues)
          stringBuilder.Append(parameterValue + " ");
        stringBuilder.AppendLine();
      }
      return stringBuilder.ToString();
    }

    public void AnimEvent(int eventInt)
    {
      // The local copy is the one checked and invoked, so a change to mCallbacks after the check
      // does not affect this call.
      AnimatorHandler.AnimEventCallback mCallbacks = this.mCallbacks;
      if (mCallbacks == null)
        return;
      mCallbacks(eventInt);
    }

    private void Update()
    {
      if ((Object) this.TargetAnimator == (Object) null || this.MaxLogEntries <= 0 || !this.ShouldLogEntries)
        return;
      AnimatorStateInfo currentAnimatorStateInfo = this.TargetAnimator.GetCurrentAnimatorStateInfo(0);
      int shortNameHash = currentAnimatorStateInfo.shortNameHash;
      // mLastStateHash starts at 0, so the first state seen is logged; a state re-entered with no
      // other state in between is not logged again.
      if (shortNameHash == this.mLastStateHash)
        return;
      this.mLastStateHash = shortNameHash;
      this.mLogEntries.Add(new AnimatorHandler.LogEntry(this.TargetAnimator));
      if (this.mLogEntries.Count <= this.MaxLogEntries)
        return;
      this.mLogEntries.RemoveAt(0);
    }

    public bool AddEventCallback(AnimatorHandler.AnimEventCallback callback)
    {
      // Callbacks are refused without a TargetAnimator, and the caller learns this from the false
      // result; RemoveEventCallback silently does nothing in the same case.
      if ((Object) this.TargetAnimator == (Object) null)
      {
        Debug.LogError((object) ("TargetAnimator is null for " + (object) this.gameObject + ". cannot add animation callback"));
        return false;
      }
      this.mCallbacks += callback;
      return true;
    }

    public void RemoveEventCallback(AnimatorHandler.AnimEventCallback callback)
    {
      if ((Object) this.TargetAnimator == (Object) null)
        return;
      this.mCallbacks -= callback;
    }

    public delegate void AnimEventCallback(int eventId);

    private class LogEntry
    {
      public long TimeStamp;
      public AnimatorStateInfo StateInfo;
      public List<string> ParameterValues;
      public string EventStr = string.Empty;

      /// <summary>
      /// The snapshot is taken at construction: game tick time, the layer 0 state, and four
      /// animator parameters read by name.
      /// </summary>
      public LogEntry(Animator animator)
      {
        this.TimeStamp = Services.DateTime.GameTicksElapsed;
        this.StateInfo = animator.GetCurrentAnimatorStateInfo(0);
        this.ParameterValues = new List<string>();
        this.ParameterValues.Add("Posture:" + animator.GetInteger("Posture").ToString());
        this.ParameterValues.Add("Walkstyle:" + animator.GetInteger("Walkstyle").ToString());
        this.ParameterValues.Add("IsPlayingOneShot:" + animator.GetBool("IsPlayingOneShot").ToString());
        this.ParameterValues.Add("KeepLooping:" + animator.GetBool("KeepLooping").ToString());
      }
    }
  }
}
