/*
 * Checks that licensing accepts a reply's token only when the reply is FullActive and signed by
 * the key it carries. A license that cannot be decrypted on this machine leaves the app Free, and
 * a failed activation yields no token.
 */
using ElreRo.Common.Encryptors;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Common.LicenseHelper;
using System.Threading;
using Xunit;

namespace ElreRo.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// Passing null for signedBy leaves the signature null, and null for keyShown leaves the
        /// public key null, so one helper builds both unsigned and mismatched replies.
        /// </summary>
        private static ActivateResponse Reply(ResponseCodes code, Signing signedBy, Signing keyShown) => new ActivateResponse
        {
            status_code = code,
            token = "token",
            signature = signedBy?.Sign("token"),
            signature_pubkey = keyShown?.PublicKey,
        };

        [Fact]
        public void GivesTheTokenOnlyOfAnActiveReplySignedByTheKeyItCarries()
        {
            var server = new Signing();

            Assert.Equal("token", LicenseValidator.ParseLicenseInfo(Reply(ResponseCodes.FullActive, server, server)));
            Assert.Equal(string.Empty, LicenseValidator.ParseLicenseInfo(Reply(ResponseCodes.FullActive, null, null)));
            // Signed by a fresh key while showing the server's public key, so the signature does
            // not verify and no token is given.
            Assert.Equal(string.Empty, LicenseValidator.ParseLicenseInfo(Reply(ResponseCodes.FullActive, new Signing(), server)));
            Assert.Equal(string.Empty, LicenseValidator.ParseLicenseInfo(Reply(ResponseCodes.ActivationKeyNotFound, server, server)));
        }

        [Fact]
        public void ALicenceThatDoesNotDecryptOnThisMachineLeavesTheAppFree()
        {
            // The license JSON is encrypted under a password other than this machine's, so reading
            // it fails and the app must stay Free.
            var settings = new SettingsModel { License = EncryptorHelper.Encrypt("{\"status\":1001,\"valid_until_ms\":4000000000}", "another machine") };

            Assert.Equal(AppStatus.Free, settings.AppStatus);
            Assert.False(settings.IsPremiumFeaturesAvailable());
        }

        [Fact]
        public void ActivationWithNoServerReachableIsRefused()
        {
            ActivateResponse reply = null;
            var done = new ManualResetEventSlim();

            LicenseValidator.ActivateAsync("ANY-KEY", r => { reply = r; done.Set(); });

            // The callback must arrive within 120000 ms, two minutes; whatever reply it passes
            // must give no token.
            Assert.True(done.Wait(120000));
            Assert.Equal(string.Empty, LicenseValidator.ParseLicenseInfo(reply));
        }
    }
}
