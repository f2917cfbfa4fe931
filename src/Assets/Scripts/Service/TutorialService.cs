using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Tutorial;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Service
{
    /// <summary>
    /// Place to store mini tutorial information.
    /// </summary>
    [DisallowMultipleComponent]
    public class TutorialService : MonoBehaviour, IService, IPersistable
    {
        public const string kPlayerPrefSeenTips = "SeenTips";

        public bool DebugAlwaysShowTips;

        [PersistedField]
        private Queue<MiniTutorial> mTipQueue = new Queue<MiniTutorial>();
        public float TipShowDelaySecs = 0.25f;

        Dictionary<string, MiniTutorial> mAvailableTipsMap;
        HashSet<string> mSeenTips;

        bool mTipsAllowed;

        void OnEnable()
        {
            if (DebugAlwaysShowTips)
            {
                mSeenTips = new HashSet<string>();
                return;
            }

            string[] seenTips = PlayerPrefs.GetString(kPlayerPrefSeenTips, string.Empty).Split(Utils.kCommaSeparator);
            mSeenTips = new HashSet<string>(seenTips);
        }

        //Service methods
        #region Service methods
        public void ServiceInit()
        {
        }

        public void ServiceStart()
        {
            if (!enabled)
                return;

            //Create the map of possible tip, exclude already seen tips and already queued ones
            mAvailableTipsMap = new Dictionary<string, MiniTutorial>();
            foreach (MiniTutorial tip in MiniTutorial.sAllTips.Values)
            {
                if (!mSeenTips.Contains(tip.name) && !mTipQueue.Contains(tip))
                {
                    mAvailableTipsMap[tip.name] = tip;
                }
            }

            //Delay the actual triggering of tutorials until after the game has had time to load.
            Services.AlarmService.AddAlarm(
                this.gameObject,
                "TutorialService Start Tips",
                0.5f,
                OnTutorialsStart);
        }

        void OnTutorialsStart()
        {
            mTipsAllowed = true;
        }

        public void TryTriggerTip(string tipName)
        {
            if (!enabled || !mTipsAllowed)
                return;
            //Remove this tip immediately so it will never be shown again
            if (mAvailableTipsMap.TryGetValue(tipName, out MiniTutorial tip))
            {
                mAvailableTipsMap.Remove(tipName);
                if (tip.DialogPages.Length == 0)
                {
                    UnityEngine.Debug.LogWarning("Cannot display tip " + tipName + " because it has no content");
                    return;
                }

                mTipQueue.Enqueue(tip);

                //Actually execute the tip? Delayed so it won't conflict with zoom-ins and load screens etc.
                StartCoroutine(CoroutineUtils.InvokeInRealtime(ShowNextTipInQueue, TipShowDelaySecs));
                UnityEngine.Debug.Log("Showing Tip " + tipName);
            }
        }

        void ShowNextTipInQueue()
        {
            if (mTipQueue.Count > 0)
            {
                // we may get into a situation where Enqueueing tips immediately
                // (like when the menu is open, and a character aging to adult opens
                // the career picker) will enqueue a tip.
                // Make sure the tip wasn't already seen before trying to show it.
                MiniTutorial nextTip = mTipQueue.Dequeue();
                if (nextTip != null) 
                {
                    if (!mSeenTips.Contains(nextTip.name))
                        Services.UI.DialogManager.ShowTutorialDialog(nextTip, false);
                }
            }
        }
        #endregion

        public void ForceTriggerTip(string tipName)
        {
            if (mAvailableTipsMap.TryGetValue(tipName, out MiniTutorial tip))
            {
                mTipQueue.Enqueue(tip);
                mAvailableTipsMap.Remove(tipName);

                Services.UI.DialogManager.ShowTutorialDialog(tip, true);
            }
        }

        public void MarkTipSeen(MiniTutorial tip)
        {
            if (!enabled || tip == null)
                return;

            mSeenTips.Add(tip.name);
            mAvailableTipsMap.Remove(tip.name);
            SaveSeenTipsPref();
        }

        private void SaveSeenTipsPref()
        {
            string newPref = string.Join(Utils.kComma, mSeenTips);
            PlayerPrefs.SetString(kPlayerPrefSeenTips, newPref);
            PlayerPrefs.Save();
        }

        //Debug
        public void ClearTipsHistory()
        {
            PlayerPrefs.DeleteKey(kPlayerPrefSeenTips);
            PlayerPrefs.Save();
            OnEnable();
        }
    }
}
