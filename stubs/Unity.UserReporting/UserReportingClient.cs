// Stand-in for Unity Cloud User Reporting's client and plugin: reports are made and accepted, nothing is captured or sent anywhere;
// a report handed over to be sent is kept, unsent.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;

namespace Unity.Cloud.UserReporting
{
    public class UserReportingClient
    {
        private readonly string mProjectIdentifier;

        internal UserReportingClient(string projectIdentifier)
        {
            mProjectIdentifier = projectIdentifier ?? "";
        }

        public bool IsSelfReporting { get; set; }

        public bool SendEventsToAnalytics { get; set; }

        public void CreateUserReport(Action<UserReport> callback)
        {
            UserReport report = new UserReport();
            report.ProjectIdentifier = mProjectIdentifier;
            report.DeviceMetadata.Add(new UserReportNamedValue("Platform", Application.platform.ToString()));
            report.DeviceMetadata.Add(new UserReportNamedValue("Version", Application.version));
            callback?.Invoke(report);
        }

        // The reports handed over to be sent, which stay here.
        public List<UserReport> UnsentReports { get; } = new List<UserReport>();

        // Nothing leaves the machine: the report is kept and the result reports "not sent".
        public void SendUserReport(UserReport userReport, Action<float, float> progressCallback, Action<bool, UserReport> callback)
        {
            UnsentReports.Add(userReport);
            callback?.Invoke(false, userReport);
        }

        public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback)
        {
            callback?.Invoke(new UserReportScreenshot());
        }

        public void Update()
        {
        }
    }
}

namespace Unity.Cloud.UserReporting.Plugin
{
    public static class UnityUserReporting
    {
        public static UserReportingClient CurrentClient { get; private set; }

        public static void Configure()
        {
            CurrentClient = new UserReportingClient("");
        }
    }

    // A coroutine body that ticks the client once per run.
    public class UnityUserReportingUpdater : IEnumerator
    {
        private int mStep;

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            if (mStep == 0)
            {
                UnityUserReporting.CurrentClient?.Update();
                mStep = 1;
                return true;
            }
            return false;
        }

        public void Reset()
        {
            mStep = 0;
        }
    }
}
