using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElreRo.Common
{
    /// <summary>
    /// The folders a quick or full scan walks.
    /// </summary>
    public static class FolderHelper
    {
        public static List<string> GetAllDrives() =>
            DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.RootDirectory.FullName).ToList();

        public static string GetUserProfileFolder() => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        /// <summary>
        /// The places malware most often lands: the profile, temp, start-up and program folders;
        /// folders this machine lacks are left out.
        /// </summary>
        public static List<string> GetSpecialFolders() =>
            new[]
            {
                GetUserProfileFolder(),
                Path.GetTempPath(),
                Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            }.Where(p => !string.IsNullOrEmpty(p) && Directory.Exists(p)).Distinct().ToList();
    }
}
