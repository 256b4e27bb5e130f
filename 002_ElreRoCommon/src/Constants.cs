using System;
using System.Configuration;
using System.IO;

namespace ElreRo.Common
{
    /// <summary>
    /// Folders and addresses the program works with. Each value comes from the program's
    /// appSettings (the .exe.config) when set there, else from its default.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The program's own folder, where ElreRo.exe and its data (CcDb.db) are, always ending with
        /// a separator, since callers append file names.
        /// </summary>
        public static string BasePath { get; set; } = WithSeparator(Setting("BasePath", AppDomain.CurrentDomain.BaseDirectory));

        public static string TempPath { get; set; } = Setting("TempPath", Path.GetTempPath());

        /// <summary>
        /// The vendor's web services, with no trailing slash.
        /// </summary>
        public static string ServicesWebUrl { get; set; } = Setting("ServicesWebUrl", "https://www.vendor.example").TrimEnd('/');

        /// <summary>
        /// The definition lists (CCDB files.json and the files it names), with no trailing slash.
        /// </summary>
        public static string DefinitionsWebUrl { get; set; } = Setting("DefinitionsWebUrl", "https://updates.example/ccdb").TrimEnd('/');

        /// <summary>
        /// Where the background service listens for the window, "host:port" on this machine.
        /// </summary>
        public static string ServiceAddress { get; set; } = Setting("ServiceAddress", "127.0.0.1:8730");

        /// <summary>
        /// The vendor's public key (Base64 of its DER SubjectPublicKeyInfo) that definition lists and
        /// settings replies are signed with. There is none by default, so no signature passes.
        /// </summary>
        public static string SignaturePubKey { get; set; } = Setting("SignaturePubKey", "");

        private static string Setting(string name, string defaultValue)
        {
            try
            {
                var value = ConfigurationManager.AppSettings[name];
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
            catch (ConfigurationErrorsException)
            {
                return defaultValue;
            }
        }

        private static string WithSeparator(string path) =>
            path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
    }
}
