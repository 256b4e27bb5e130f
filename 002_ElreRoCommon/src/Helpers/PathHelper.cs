using System;
using System.IO;
using System.Linq;

namespace ElreRo.Common.Helpers
{
    public static class PathHelper
    {
        private static readonly Environment.SpecialFolder[] _specialFolders =
        {
            Environment.SpecialFolder.Windows,
            Environment.SpecialFolder.System,
            Environment.SpecialFolder.SystemX86,
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.ProgramFilesX86,
        };

        /// <summary>
        /// True when the path lies in the Windows or program folders, whose files the user must not
        /// delete as duplicates.
        /// </summary>
        public static bool IsPathInSpecFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            var fullPath = Path.GetFullPath(path);
            return _specialFolders.Select(Environment.GetFolderPath)
                .Where(f => !string.IsNullOrEmpty(f))
                .Any(f => fullPath.StartsWith(f.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
        }
    }
}
