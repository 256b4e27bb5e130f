using System;

namespace ElreRo.Common.Helpers
{
    public static class VersionComparrer
    {
        /// <summary>
        /// True when the offered version is newer than the current one; an unreadable version
        /// compares as not newer.
        /// </summary>
        public static bool Compare(string offered, string current) =>
            Version.TryParse(offered, out var offeredVersion) && Version.TryParse(current, out var currentVersion)
            && offeredVersion > currentVersion;
    }
}
