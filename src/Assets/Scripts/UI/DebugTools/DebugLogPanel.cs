/*
 * Captures Unity log messages in an in-memory list and shows one entry at a time with its stack
 * trace. HandleLog drops ignored log types and message prefixes, can merge repeats of the same
 * message and stack trace into one counted entry, and opens the panel or jumps it to the newest
 * entry unless the user closed it permanently. SetDislayedLog draws an entry by index, with -1
 * meaning the newest, and the previous and next buttons step from the shown index.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.DebugTools
{
    public class DebugLogPanel : MonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public Image TitleBackground;
        public TextMeshProUGUI LogText;
        public bool CompressLogs = true;
        public Color WarningLogColor = Color.yellow;
        public Color ErrorLogColor = Color.red;
        public LogType[] IgnoredLogTypes;
        public string[] IgnoredLogStrings;

        private bool mClosedPermanently = false;

        private List<LogData> mLogs;
        private int mDisplayedLogIndex = -1;
        private Dictionary<string, int> mCompressedLogMapping = new Dictionary<string, int>();

        // Show the menu after subscribing to
        // the log event.
        private void OnEnable()
        {
            // Subscribe to the log event.
            if( mLogs == null)
            {
                // The null check means the handler subscribes only on the first enable;
                // unsubscribing happens only in OnDestroy, so logs keep being collected while the
                // panel is hidden, and this is what lets HandleLog reopen it.
                Application.logMessageReceived += HandleLog;
                mLogs = new List<LogData>();
            }
            SetDislayedLog(-1);
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= HandleLog;
        }

        private bool IsIgnored(string logString, LogType logType)
        {
            for( int i = 0; i < IgnoredLogTypes.Length; i++)
            {
                if( logType == IgnoredLogTypes[i])
                {
                    return true;
                }
            }

            foreach( string s in IgnoredLogStrings)
            {
                // A prefix match: the ignored string "Shader" hides "Shader compile failed" but
                // not "Failed shader".
                if( logString.StartsWith(s))
                {
                    return true;
                }
            }

            return false;
        }

        private void HandleLog(string logString, string stackTrace, LogType logType)
        {
            if (!IsIgnored(logString, logType))
            {
                // The merge key is message plus stack trace, so the same text logged from two call
                // sites stays as two entries.
                string logKey = logString + stackTrace;
                LogData logData = null;

                if ( CompressLogs )
                {
                    int existingIndex = -1;
                    if( mCompressedLogMapping.TryGetValue( logKey, out existingIndex ) )
                    {
                        logData = mLogs[existingIndex];
                    }
                }
                if( logData == null )
                {
                    logData = new LogData();
                    logData.LogString = logString;
                    logData.StackTrace = stackTrace;
                    logData.LogType = logType;
                    logData.LastTimeStamp = System.DateTime.Now;
                    mLogs.Add(logData);
                    if (CompressLogs)
                    {
                        // Stores the list index so later repeats find this entry directly.
                        mCompressedLogMapping[logKey] = mLogs.Count - 1;
                    }
                }
                else
                {
                    logData.LastTimeStamp = System.DateTime.Now;
                    // Repeats only raise the count and update the timestamp; the entry keeps its
                    // original place in the list.
                    logData.NumTimesTriggered++;
                }


                // Show the panel unless it was closed permanently
                if ( !mClosedPermanently)
                {
                    if (!gameObject.activeInHierarchy)
                    {
                        // Activating the panel runs OnEnable, which shows the newest entry itself,
                        // so only the already-active branch needs the explicit call.
                        gameObject.SetActive(true);
                    }
                    else
                    {
                        SetDislayedLog(-1);
                    }
                }
            }
        }

        private class LogData
        {
            public string LogString;
            public string StackTrace;
            public LogType LogType;
            public DateTime LastTimeStamp;
            public int NumTimesTriggered = 1;
        }

        private void SetDislayedLog( int logIndex )
        {
            if (logIndex == -1)
            {
                // -1 selects the newest entry. So ShowPreviousLog from entry 0 asks for -1 and
                // wraps to the newest, while ShowNextLog past the end fails the check below and
                // leaves the display unchanged.
                logIndex = mLogs.Count - 1;
            }
            if (logIndex < 0 || logIndex >= mLogs.Count)
            {
                return;
            }
            mDisplayedLogIndex = logIndex;
            LogData logData = mLogs[logIndex];

            // e.g. the third distinct entry, an error seen four times, reads "#2: Error x4".
            TitleText.text = "#" + logIndex + ": "  + logData.LogType.ToString() + ( logData.NumTimesTriggered > 1 ? " x" + logData.NumTimesTriggered : string.Empty);
            // "<br>" is TextMeshPro line-break markup, which leaves a blank line between the
            // message and the stack trace.
            LogText.text = logData.LogString + "<br><br>" + logData.StackTrace;

            switch( logData.LogType )
            {
                case LogType.Exception:
                case LogType.Error:
                // Exceptions, errors and asserts use ErrorLogColor; warnings and plain logs use
                // WarningLogColor.
                case LogType.Assert:
                    TitleBackground.color = ErrorLogColor;
                    break;
                default:
                    TitleBackground.color = WarningLogColor;
                    break;
            }
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        public void ClosePermanently()
        {
            // Only this flag stops the automatic reopening; Close alone lets the next log reopen
            // the panel.
            mClosedPermanently = true;
            Close();
        }

        public void ShowPreviousLog()
        {
            SetDislayedLog(mDisplayedLogIndex - 1);
        }

        public void ShowNextLog()
        {
            SetDislayedLog(mDisplayedLogIndex + 1);
        }

        public void CopyToClipboard()
        {
            GUIUtility.systemCopyBuffer = LogText.text;
        }
    }
}
