// Stand-in for Unity Cloud User Reporting's report data (UserReport, UserReportAttachment, UserReportNamedValue, UserReportScreenshot).
using System;
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting
{
    public struct UserReportNamedValue
    {
        public UserReportNamedValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    public struct UserReportAttachment
    {
        public UserReportAttachment(string name, string fileName, string contentType, byte[] data)
        {
            Name = name;
            FileName = fileName;
            ContentType = contentType;
            // Null data gives an empty string here, whereas the plugin hands it straight to
            // Convert.ToBase64String, which throws on null.
            DataBase64 = Convert.ToBase64String(data ?? new byte[0]);
        }

        public string Name { get; set; }

        public string FileName { get; set; }

        public string ContentType { get; set; }

        public string DataBase64 { get; set; }
    }

    public struct UserReportScreenshot
    {
        private string mDataBase64;

        public string DataBase64
        {
            get { return mDataBase64 ?? ""; }
            set { mDataBase64 = value; }
        }
    }

    public class UserReport
    {
        public List<UserReportAttachment> Attachments { get; set; } = new List<UserReportAttachment>();

        public List<UserReportNamedValue> Dimensions { get; set; } = new List<UserReportNamedValue>();

        public List<UserReportNamedValue> Fields { get; set; } = new List<UserReportNamedValue>();

        public List<UserReportNamedValue> DeviceMetadata { get; set; } = new List<UserReportNamedValue>();

        public string Summary { get; set; } = "";

        public string ProjectIdentifier { get; set; } = "";

        public UserReportScreenshot Thumbnail { get; set; }
    }
}
