// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes: records what the app sends and logs it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly List<string> sent = new List<string>();

        // Everything sent so far, one line each: "start …", "user …", "event …", "error …".
        public static IReadOnlyList<string> Sent { get { lock (sent) return sent.ToArray(); } }

        /// <summary>
        /// The app secret is ignored here; the real AppCenter.Start configures the SDK with it.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Record("start " + string.Join(",", services.Select(s => s.Name)));

        public static void SetUserId(string userId) => Record("user " + userId);

        internal static void Record(string line)
        {
            lock (sent) sent.Add(line);
            Console.Error.WriteLine("[AppCenter] " + line);
        }

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null || properties.Count == 0 ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Record("event " + name + AppCenter.Format(properties));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog { }

    public static class Crashes
    {
        /// <summary>
        /// Attachments are ignored in this stub; the real TrackError sends them with the error
        /// report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments) =>
            AppCenter.Record("error " + exception?.GetType().Name + ": " + exception?.Message + AppCenter.Format(properties));
    }
}
