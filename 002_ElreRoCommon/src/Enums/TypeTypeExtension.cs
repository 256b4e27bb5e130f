/*
 * Classifies item types as browser, quarantinable or fixable, converts integers and type strings
 * to TypeType, and maps types to localised labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreRo.Common.Enums
{
    public static class TypeTypeExtension
    {
        public static bool IsBrowserType(this TypeType tType)
        {
            return _browserTypes.Contains(tType);
        }
        public static bool IsQuarantinableType(this TypeType tType)
        {
            return _quarantinableTypes.Contains(tType);
        }
        public static bool IsFixableType(this TypeType tType)
        {
            return _fixableTypes.Contains(tType);
        }
        /// <summary>
        /// Static initialisers run in text order, so these two lists must stay above _fixableTypes,
        /// whose Union reads them; placed below it they would still be null at that point.
        /// </summary>
        static List<TypeType> _browserTypes = new List<TypeType>()
            {TypeType.SpamAds, TypeType.Extension };

        static List<TypeType> _quarantinableTypes = new List<TypeType>()
            {TypeType.File, TypeType.Process, TypeType.RegistryKey, TypeType.Cookie, TypeType.Mime, TypeType.Stream };

        /// <summary>
        /// Union drops repeats, giving the six quarantinable types followed by the two browser
        /// types.
        /// </summary>
        static List<TypeType> _fixableTypes = _quarantinableTypes.Union(_browserTypes).ToList();
        /// <summary>
        /// Accepts 0 through the value of MailBoxElement; anything else becomes Unknown.
        /// </summary>
        public static TypeType ToTypeType(this int intType) => intType >= 0 && intType <= (int)TypeType.MailBoxElement ? (TypeType)intType : TypeType.Unknown;
        public static string Translate(this TypeType tType)
        {
            // Types without a case, such as Icon or Other, get the Unknown label.
            switch (tType)
            {
                case TypeType.File: return Language.Resources.File;
                case TypeType.BootSector: return Language.Resources.BootSector;
                case TypeType.Process: return Language.Resources.Process;
                case TypeType.RegistryKey: return Language.Resources.RegistryKey;
                case TypeType.Cookie: return Language.Resources.Cookie;
                case TypeType.Mime: return Language.Resources.Mime;
                case TypeType.Stream: return Language.Resources.Stream;
                case TypeType.MailBoxElement: return Language.Resources.MailBoxElement;
                case TypeType.Unknown: return Language.Resources.Unknown;
                case TypeType.Image: return Language.Resources.Image;
                case TypeType.Sound: return Language.Resources.Sound;
                case TypeType.Video: return Language.Resources.Video;
                default: return Language.Resources.Unknown;
            }
        }

        public static TypeType ToTypeType(this string strType)
        {
            // Matching is case-sensitive and the first match wins: "image/png" gives Image, while
            // "Image" matches none of the checks and gives Other; a null string throws.
            if (strType.Contains("image") || strType.Contains("Icon"))
            {
                return TypeType.Image;
            }
            if (strType.Contains("Sound"))
            {
                return TypeType.Sound;
            }
            if (strType.Contains("Video"))
            {
                return TypeType.Video;
            }
            return TypeType.Other;
        }
    }
}
