/*
 * Handles license activation and checking. ActivateAsync and Deactivate send the key to the
 * licensing service through WebClient. ParseLicenseInfo accepts a response only when its RSA
 * signature verifies and its status code is one of the listed states. Decrypt turns a stored token
 * back into a LicenceInfo, using this machine's hardware ID as the key.
 */
using ElreRo.Common.Entities;
using ElreRo.Common.Encryptors;
using ElreRo.Common.SystemInfo;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace ElreRo.Common.LicenseHelper
{
    public class LicenseValidator
    {
        public static void ActivateAsync(string licKey, Action<ActivateResponse> callBack)
        {
            // Runs on a thread-pool thread, so callBack is invoked on that thread and not on the
            // caller's; a null callBack still sends the request.
            Task.Run(() =>
            {
                WebClient client = new WebClient();
                var result = client.ActivateKey(new ActivateRequest { activation_key = licKey });
                callBack?.Invoke(result);
            });
        }

        public static ActivateResponse Deactivate(string licKey)
        {
            WebClient client = new WebClient();
            return client.DeactivateKey(new ActivateRequest { activation_key = licKey });
        }

        public static string ParseLicenseInfo(ActivateResponse response, bool validate = true)
        {
            // Passing validate as false skips the signature check, so only the status code
            // decides.
            if (validate && !IsSignatureValid(response))
            {
                return string.Empty;
            }

            // Expired full and trial states still return the token, so callers must read the token
            // itself to tell active from expired.
            if (new[] { ResponseCodes.FreeActive, ResponseCodes.FullActive, ResponseCodes.FullExpired, ResponseCodes.TrialActive, ResponseCodes.TrialExpired }.Contains(response.status_code))
            {
                return response.token;
            }

            return string.Empty;
        }

        private static bool IsSignatureValid(ActivateResponse response)
        {
            if (response == null)
            {
                return false;
            }

            return RSAHelper.Verify(response.token, response.signature, response.signature_pubkey);
        }

        public static LicenceInfo Decrypt(string license)
        {
            // Decryption uses the cached hardware ID from SystemData. If decryption or
            // deserialization throws, the exception is tracked and an empty LicenceInfo is
            // returned instead.
            return TryCatch.Exec(() =>
            {
                var hId = SystemData.GetHardwareId();
                var json = EncryptorHelper.Decrypt(license, hId);

                return new JavaScriptSerializer().Deserialize<LicenceInfo>(json);
            }, (ex) => new LicenceInfo());
        }
    }
}
