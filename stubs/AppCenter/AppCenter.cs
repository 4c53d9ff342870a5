// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes:
// nothing is sent anywhere; each call writes one log line to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void SetUserId(string userId) => Log("SetUserId " + userId);

        public static void SetCustomProperties(CustomProperties customProperties) =>
            Log("SetCustomProperties " + Format(customProperties.Properties));

        internal static void Log(string line) => Console.Error.WriteLine("AppCenter: " + line);

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : "{" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }

    public class CustomProperties
    {
        internal Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public CustomProperties Set(string key, string value)
        {
            Properties[key] = value;
            return this;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Log(("TrackEvent " + name + " " + AppCenter.Format(properties)).TrimEnd());
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        /// <summary>
        /// Unlike the library's Crashes.TrackError, which also takes error attachments as a last
        /// parameter, this stub has no attachments parameter.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Log(("TrackError " + exception.GetType().Name + ": " + exception.Message + " " + AppCenter.Format(properties)).TrimEnd());
    }
}
