/*
 * Converts integer codes to web threat types and maps each type to a localised label.
 */
using System;

namespace ElreRo.Common.Enums
{
    public static class WebThreatTypeExtension
    {
        /// <summary>
        /// The cast does not check membership, so an integer without a named member passes through,
        /// and Translate then gives it the Unknown label by default.
        /// </summary>
        public static WebThreatType ToWebThreatType(this int intType) => TryCatch.Exec(() => (WebThreatType)intType, (Exception ex) => WebThreatType.Unknown);
        public static string Translate(this WebThreatType tType)
        {
            switch (tType)
            {
                case WebThreatType.Malware: return Language.Resources.Malware;
                case WebThreatType.Phishing: return Language.Resources.Phishing;
                case WebThreatType.Fraud: return Language.Resources.Fraud;
                case WebThreatType.Untrusted: return Language.Resources.Untrusted;
                case WebThreatType.Spam: return Language.Resources.Spam;
                case WebThreatType.Unavailable: return Language.Resources.Unavailable;
                case WebThreatType.Virus: return Language.Resources.Virus;
                case WebThreatType.Safe: return Language.Resources.Safe;
                case WebThreatType.Unknown: return Language.Resources.Unknown;
                case WebThreatType.Pua: return Language.Resources.Pua;
                case WebThreatType.Miner: return Language.Resources.Miner;
                default: return Language.Resources.Unknown;
            }
        }
    }
}
