// Stand-in for UnityEngine.CrashReportHandler: keeps the user metadata that would go with a crash report.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        /// <summary>The metadata set so far (readable by tests).</summary>
        static readonly Dictionary<string, string> userMetadata = new Dictionary<string, string>();

        static CrashReportHandler() => Engine.resetting += () => userMetadata.Clear();

        public static void SetUserMetadata(string key, string value)
        {
            if (value == null) userMetadata.Remove(key);
            else userMetadata[key] = value;
        }

        public static string GetUserMetadata(string key) => userMetadata.TryGetValue(key, out var v) ? v : null;
    }
}
