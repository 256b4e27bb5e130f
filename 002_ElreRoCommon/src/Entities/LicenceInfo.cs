/*
 * Holds licence and activation data and maps response codes to an application status. LicenceInfo
 * stores a licence state and compares field by field; ActivateRequest computes its bundle id,
 * device hash and version on each read; ActivateResponse carries a reply; the extension turns a
 * ResponseCodes value into Free, Trial or Premium.
 */
using System;
using ElreRo.Common.Enums;
namespace ElreRo.Common.Entities
{
    public class LicenceInfo
    {
        public string activation_hash { get; set; }
        public string activation_key { get; set; }
        public int lastcheck_ms { get; set; }
        public ResponseCodes status { get; set; }
        public string tag1 { get; set; }
        public string tag2 { get; set; }
        public string tag3 { get; set; }
        public uint valid_until_ms { get; set; }

        /// <summary>
        /// Delegates to the ResponseCodes extension below, so the mapping lives in one place.
        /// </summary>
        public AppStatus GetAppStatus()
        {
            return status.GetAppStatus();
        }

        /// <summary>
        /// Two instances are equal only when all eight properties match; anything that is not a
        /// LicenceInfo, null included, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var inf = obj as LicenceInfo;
            if (inf == null) return false;
            return inf.activation_hash == activation_hash
                  && inf.activation_key == activation_key
                  && inf.lastcheck_ms == lastcheck_ms
                  && inf.status == status
                  && inf.tag1 == tag1
                  && inf.tag2 == tag2
                  && inf.tag3 == tag3
                  && inf.valid_until_ms == valid_until_ms;

        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


    /// <summary>
    /// Reply data with flags for input and server errors, a signature with its public key, a status
    /// code and a token; it has no logic of its own.
    /// </summary>
    public class ActivateResponse
    {
        public bool inputerror { get; set; }
        public bool server_error { get; set; }

        public string signature { get; set; }
        public string signature_pubkey { get; set; }
        public ResponseCodes status_code { get; set; }
        public string token { get; set; }
    }

    public class ActivateRequest
    {
        public string activation_key { get; set; }
        public string bundle_id => "COM.ELRERO.ANTIVIRUS".ToUpperInvariant();
        /// <summary>
        /// Device hash and version are fetched from SystemInfo.SystemData each time the property is
        /// read.
        /// </summary>
        public string device_hash => SystemInfo.SystemData.GetHardwareId();
        public int version => SystemInfo.SystemData.GetIntAppVersion();

    }

    public static class ResponseCodesExtension
    {
        /// <summary>
        /// Only FullActive yields Premium and only TrialActive yields Trial; every other code,
        /// whether expired, an error or unlisted, falls back to Free.
        /// </summary>
        public static AppStatus GetAppStatus(this ResponseCodes responseCode)
        {
            switch (responseCode)
            {
                case ResponseCodes.FreeActive:
                    return AppStatus.Free;
                case ResponseCodes.FullActive:
                    return AppStatus.Premium;
                case ResponseCodes.TrialActive:
                    return AppStatus.Trial;
                case ResponseCodes.TrialExpired:
                    return AppStatus.Free;
                case ResponseCodes.FullExpired:
                    return AppStatus.Free;
                case ResponseCodes.NeedsOnlineCheck:
                    return AppStatus.Free;
                case ResponseCodes.NumberOfActivationsExceeded:
                    return AppStatus.Free;
                case ResponseCodes.ActivationKeyDisabled:
                    return AppStatus.Free;
                case ResponseCodes.ActivationKeyNotFound:
                    return AppStatus.Free;
                case ResponseCodes.ActivationDisabledOnDevice:
                    return AppStatus.Free;
                case ResponseCodes.OtherError:
                    return AppStatus.Free;
                default:
                    return AppStatus.Free;
            }
        }
    }
}
