using System;
using System.IO;

namespace ElreRo.Common
{
    /// <summary>
    /// Appends lines to log.txt in the data folder; a failure to write is swallowed.
    /// </summary>
    public static class FileLogger
    {
        private static readonly object _lock = new object();

        public static void Log(LogType type, string message)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Constants.BasePath);
                    File.AppendAllText(Path.Combine(Constants.BasePath, "log.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {type} {message}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
