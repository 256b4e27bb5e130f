// Stand-in for the Microsoft.AppCenter crash and event reporting packages, which this registry does
// not serve. It sends nothing anywhere: what it is given is appended to a local log file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static bool _enabled = true;

        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "ElreRo.AppCenter.log");

        public static void SetEnabled(bool enabled) => _enabled = enabled;

        internal static void Write(string kind, string text, IDictionary<string, string> properties)
        {
            if (!_enabled)
            {
                return;
            }
            try
            {
                var extra = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
                File.AppendAllText(LogPath, $"{DateTime.Now:u} {kind} {text}{extra}{Environment.NewLine}");
            }
            catch (Exception)
            {
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Write("Error", exception?.ToString(), properties);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Write("Event", name, properties);
    }
}
