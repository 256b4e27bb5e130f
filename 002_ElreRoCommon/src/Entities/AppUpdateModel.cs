/*
 * Two models describe an application update: an envelope carrying a token, a signature and a
 * signature public key around an inner model with the version, two setup URLs, a changelog, a
 * release date, a mandatory marker and a save path. Every property is stored and read through the
 * inherited GetValue/SetValue pair, keyed by a lambda naming that property.
 */
using System;

namespace ElreRo.Common.Entities
{
    public class AppUpdateEnvelopeModel : PropertyChangedNotification
    {
        public string Token { get => GetValue(() => Token); set => SetValue(() => Token, value); }
        public string Signature { get => GetValue(() => Signature); set => SetValue(() => Signature, value); }
        public string SignaturePubKey { get => GetValue(() => SignaturePubKey); set => SetValue(() => SignaturePubKey, value); }
        public AppUpdateModel Update { get => GetValue(() => Update); set => SetValue(() => Update, value); }
    }

    public class AppUpdateModel: PropertyChangedNotification
    {
        public string Version { get => GetValue(() => Version); set => SetValue(() => Version, value); }
        public string UrlCCSetup { get => GetValue(() => UrlCCSetup); set => SetValue(() => UrlCCSetup, value); }
        public string UrlSetupIss { get => GetValue(() => UrlSetupIss); set => SetValue(() => UrlSetupIss, value); }
        public string ChangeLog { get => GetValue(() => ChangeLog); set => SetValue(() => ChangeLog, value); }
        public UInt32 ReleaseDate { get => GetValue(() => ReleaseDate); set => SetValue(() => ReleaseDate, value); }
        /// <summary>
        /// Held as text rather than a boolean, so any caller deciding whether the update is
        /// required has to interpret the string itself.
        /// </summary>
        public string Mandatory { get => GetValue(() => Mandatory); set => SetValue(() => Mandatory, value); }
        public string SavePath { get => GetValue(() => SavePath); set => SetValue(() => SavePath, value); }
    }
}
