// Stand-in for Unity Cloud User Reporting (Unity.Cloud.UserReporting, .Client, .Plugin): takes a report, keeps the
// ones sent (UnityUserReporting.SentReports) and answers success; callbacks run on the main thread when the
// client updates, as UnityUserReportingUpdater drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Cloud.UserReporting.Client;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;

namespace Unity.Cloud.UserReporting
{
    public struct UserReportNamedValue
    {
        public string Name;
        public string Value;

        public UserReportNamedValue(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public struct UserReportScreenshot { }

    public class UserReport
    {
        public string ProjectIdentifier;
        public string Summary;
        public List<UserReportNamedValue> DeviceMetadata = new List<UserReportNamedValue>();
        public List<UserReportNamedValue> Dimensions = new List<UserReportNamedValue>();
        public List<UserReportNamedValue> Fields = new List<UserReportNamedValue>();
    }

    public class UserReportingClientConfiguration { }
}

namespace Unity.Cloud.UserReporting.Client
{
    public class UserReportingClient
    {
        readonly List<Action> queue = new List<Action>();

        public string ProjectIdentifier => "venue";
        public UnityUserReportingPlatform Platform { get; }

        internal UserReportingClient() { Platform = new UnityUserReportingPlatform(this); }

        internal void Later(Action action) => queue.Add(action);

        public void Update()
        {
            var now = queue.ToArray();
            queue.Clear();
            foreach (var a in now) a();
        }

        /// <summary>
        /// Captures nothing and ignores both size limits. The callback gets an empty screenshot on
        /// the next Update, whereas the real client captures the screen.
        /// </summary>
        public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback) => Later(() => callback(new UserReportScreenshot()));

        public void CreateUserReport(Action<UserReport> callback)
        {
            var report = new UserReport { ProjectIdentifier = ProjectIdentifier };
            report.DeviceMetadata.Add(new UserReportNamedValue("Platform", Application.platform.ToString()));
            report.DeviceMetadata.Add(new UserReportNamedValue("Version", Environment.OSVersion.Version.ToString()));
            Later(() => callback(report));
        }

        public void SendUserReport(UserReport userReport, Action<float, float> progressCallback, Action<bool, UserReport> callback)
        {
            UnityUserReporting.SentReports.Add(userReport);
            Later(() =>
            {
                progressCallback(1, 1);
                callback(true, userReport);
            });
        }
    }
}

namespace Unity.Cloud.UserReporting.Plugin
{
    public static class UnityUserReporting
    {
        static UserReportingClient client;
        /// <summary>Every report sent, in order (readable by tests).</summary>
        public static readonly List<UserReport> SentReports = new List<UserReport>();

        public static UserReportingClient CurrentClient => client ??= new UserReportingClient();

        static UnityUserReporting() => Engine.resetting += () => { client = null; SentReports.Clear(); };

        /// <summary>
        /// The configuration is ignored, and the new client drops any callbacks still queued on the
        /// old one.
        /// </summary>
        public static void Configure(UserReportingClientConfiguration configuration) => client = new UserReportingClient();
    }

    public class UnityUserReportingPlatform
    {
        readonly UserReportingClient client;
        internal UnityUserReportingPlatform(UserReportingClient client) { this.client = client; }

        /// <summary>
        /// Nothing is posted: the arguments are ignored, and the callback gets success with an
        /// empty reply on the next Update.
        /// </summary>
        public void Post(string endpoint, string contentType, byte[] content, Action<float, float> progressCallback, Action<bool, byte[]> callback) =>
            client.Later(() =>
            {
                progressCallback(1, 1);
                callback(true, new byte[0]);
            });
    }

    /// <summary>Runs the current client's queued callbacks each time it is started as a coroutine.</summary>
    public class UnityUserReportingUpdater : IEnumerator
    {
        public object Current => null;

        public bool MoveNext()
        {
            UnityUserReporting.CurrentClient.Update();
            return false;
        }

        public void Reset() { }
    }
}
