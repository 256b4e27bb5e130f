using System;

namespace ElreRo.Common.Extensions
{
    /// <summary>
    /// Display forms of dates, sizes, speeds and counts. Sizes use decimal units (1 KB = 1000 B),
    /// as the big-file thresholds do.
    /// </summary>
    public static class ConvertExtensions
    {
        private static readonly string[] _units = { "B", "KB", "MB", "GB", "TB" };

        public static DateTime ConvertToUTCDate(this uint unixSeconds) =>
            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixSeconds);

        public static DateTime ConvertToDate(this uint unixSeconds) => unixSeconds.ConvertToUTCDate().ToLocalTime();

        /// <summary>
        /// For example "1.25 MB"; wholeNumber rounds to "1 MB".
        /// </summary>
        public static string ConvertBytes(this float bytes, bool wholeNumber = false) => Format(bytes, wholeNumber ? "0" : "0.##", " ");

        public static string ConvertBytes(this long bytes, bool wholeNumber = false) => ((float)bytes).ConvertBytes(wholeNumber);

        /// <summary>
        /// The short form, for example "1.3MB".
        /// </summary>
        public static string ConvertBytesMinimized(this long bytes, bool wholeNumber = false) => Format(bytes, wholeNumber ? "0" : "0.#", "");

        private static string Format(float bytes, string number, string separator)
        {
            var unit = 0;
            while (Math.Abs(bytes) >= 1000 && unit < _units.Length - 1)
            {
                bytes /= 1000;
                unit++;
            }
            return bytes.ToString(number) + separator + _units[unit];
        }

        public static string ConvertSpeed(this float bytesPerSecond) => bytesPerSecond.ConvertBytes() + "/s";

        /// <summary>
        /// For example 1234 gives "1.2K" and 2500000 gives "2.5M".
        /// </summary>
        public static string ConvertCount(this long count)
        {
            if (Math.Abs(count) >= 1000000)
            {
                return (count / 1000000f).ToString("0.#") + "M";
            }
            return Math.Abs(count) >= 1000 ? (count / 1000f).ToString("0.#") + "K" : count.ToString();
        }
    }
}
