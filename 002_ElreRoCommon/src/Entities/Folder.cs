/*
 * Wraps a folder path with a display name and a thumbnail icon, both computed anew on every
 * property read.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using ElreRo.Common.Extensions;
using ElreRo.Helpers;

namespace ElreRo.Common.Entities
{
    public class Folder
    {
        public string Path { get; set; }

        public string Name => GetName();

        public BitmapImage Icon => GetIcon(100);

        /// <summary>
        /// Asks the Windows thumbnail provider for a square image of the given size and returns
        /// null when none is produced.
        /// </summary>
        private BitmapImage GetIcon(int iconSize)
        {
            var bmp = WindowsThumbnailProvider.GetThumbnail(Path, iconSize, iconSize, ThumbnailOptions.None);
            if (bmp == null) return null;
            return bmp.ToImageSource();
        }




        private string GetName()
        {
            var folderName = System.IO.Path.GetFileName(Path);
            // A drive root such as C:\ has no file name, so the name comes from the drive whose
            // Name equals the path, e.g. "System (C:\)"; with no matching drive the path itself is
            // shown.
            if (string.IsNullOrEmpty(folderName))
            {
                var drive = DriveInfo.GetDrives().ToList().FirstOrDefault(d => d.Name.Equals(Path));
                if (drive == null) return Path;
                return drive.VolumeLabel + " (" + drive.Name + ")";
            }

            return folderName;
        }


    }
}
