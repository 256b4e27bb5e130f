using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace ElreRo.Common.Extensions
{
    public static class FileExtension
    {
        /// <summary>
        /// Deletes the file, read-only or not; a failure is only reported, so callers judge the
        /// result by whether the file is gone.
        /// </summary>
        public static void DeleteFile(string path) => TryCatch.Exec(() =>
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        });
    }

    /// <summary>
    /// Apart from FileExtension, whose callers also run where WPF is missing.
    /// </summary>
    public static class BitmapExtension
    {
        public static BitmapImage ToImageSource(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
