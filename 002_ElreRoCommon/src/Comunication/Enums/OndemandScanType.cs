/*
 * Lists the three on-demand scan kinds and turns a nullable value into display text.
 */
using System;

namespace ElreRo.Common.Comunication.Enums
{
    public enum OndemandScanType
    {
        Quick,
        Full,
        Custom
    }

    public static class OndemandScanTypeExtension
    {
        /// <summary>
        /// Null or an undefined value gives an empty string; Full shows as "Full System".
        /// </summary>
        public static String ToNiceString(this OndemandScanType? scanType) => scanType switch
        {
            OndemandScanType.Full => "Full System",
            OndemandScanType.Custom => "Custom",
            OndemandScanType.Quick => "Quick",
            _ => "",
        };

        /// <summary>
        /// Lower-cased display text, so Full gives "full system" and null gives "".
        /// </summary>
        public static String ToStringLowered(this OndemandScanType? scanType) => scanType.ToNiceString().ToLower();
    }
}
