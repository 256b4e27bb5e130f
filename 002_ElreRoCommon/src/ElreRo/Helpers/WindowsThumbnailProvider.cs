using ElreRo.Common;
using System;
using System.Drawing;
using System.IO;

namespace ElreRo.Helpers
{
    public static class WindowsThumbnailProvider
    {
        /// <summary>
        /// A picture's own thumbnail, or else the icon Windows shows for the file; null when there
        /// is neither.
        /// </summary>
        public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options) => TryCatch.Exec(() =>
        {
            if (!File.Exists(fileName))
            {
                return null;
            }
            if (!options.HasFlag(ThumbnailOptions.IconOnly))
            {
                Bitmap thumbnail = null;
                try
                {
                    using (var image = Image.FromFile(fileName))
                    {
                        thumbnail = new Bitmap(image, width, height);
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Image.FromFile's answer for a file that is not a picture.
                }
                if (thumbnail != null || options.HasFlag(ThumbnailOptions.ThumbnailOnly))
                {
                    return thumbnail;
                }
            }
            using (var icon = Icon.ExtractAssociatedIcon(fileName))
            using (var bitmap = icon?.ToBitmap())
            {
                return bitmap == null ? null : new Bitmap(bitmap, width, height);
            }
        }, ex => null);
    }
}
