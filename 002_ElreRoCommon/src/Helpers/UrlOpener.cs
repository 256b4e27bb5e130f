using System;
using System.Diagnostics;

namespace ElreRo.Common.Helpers
{
    public static class UrlOpener
    {
        /// <summary>
        /// Opens the address in the default browser; a failure is only reported.
        /// </summary>
        public static void TryOpenUrl(string url) =>
            TryCatch.Exec(() => { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); });
    }
}
