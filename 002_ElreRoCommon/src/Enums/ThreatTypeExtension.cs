/*
 * Converts integer codes to threat types, flags the types treated as suspicious rather than
 * malicious, and maps each type to a localised label, optionally lowercased.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreRo.Common.Enums
{
    public static class ThreatTypeExtension
    {
        public static bool IsSuspiciosType(this ThreatType tType)
        {
            return _suspiciosTypes.Contains(tType);
        }
        /// <summary>
        /// PUP, browser extensions and SpamAds are the suspicious types.
        /// </summary>
        private static List<ThreatType> _suspiciosTypes = new List<ThreatType>()
            {ThreatType.PUP, ThreatType.Extension, ThreatType.SpamAds};

        /// <summary>
        /// Accepts 0 through the value of Archbomb; anything outside that range becomes Unknown.
        /// </summary>
        public static ThreatType ToThreatType(this int intType) => intType >= 0 && intType <= (int)ThreatType.Archbomb ? (ThreatType)intType : ThreatType.Unknown;
        public static string Translate(this ThreatType tType)
        {
            switch (tType)
            {
                case ThreatType.Malware: return Language.Resources.Malware;
                case ThreatType.Spyware: return Language.Resources.Spyware;
                case ThreatType.Adware: return Language.Resources.Adware;
                case ThreatType.Spam: return Language.Resources.Spam;
                case ThreatType.Rootkit: return Language.Resources.Rootkit;
                case ThreatType.Dialer: return Language.Resources.Dialer;
                case ThreatType.PUP: return Language.Resources.PUP;
                case ThreatType.Archbomb: return Language.Resources.Archbomb;
                case ThreatType.Unknown: return Language.Resources.Unknown;
                // SpamAds reuses the Spam label, so the two read alike.
                case ThreatType.SpamAds: return Language.Resources.Spam;
                case ThreatType.Extension: return Language.Resources.Extension;

                default: return Language.Resources.Unknown;
            }
        }

        public static string TranslateToLow(this ThreatType tType)
        {
            var trans = tType.Translate();
            // PUP keeps the label's own casing; every other label is lowercased with the current
            // culture.
            return tType == ThreatType.PUP ? trans : trans.ToLower();
        }
    }
}
