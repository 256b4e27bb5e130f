/*
 * Tests the library's WebClient, Reader and Updater against an in-process web server that serves
 * files from a temporary folder. Each test instance starts its own server on a port the OS picks
 * and points the static Constants at it. The signing key is shared by all instances and by
 * ServiceFixture. Publish writes encrypted definition files with valid signatures, wrong
 * signatures or foreign keys, so Reader and Updater can be checked against each case.
 */
using ElreRo.Common;
using ElreRo.Common.CCDB;
using ElreRo.Common.CCDB.Model;
using ElreRo.Common.Encryptors;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace ElreRo.Tests
{
    /// <summary>
    /// The library's WebClient and CCDB classes against the web services stand-in on a free loopback port.
    /// </summary>
    public class WebServicesTests : IDisposable
    {
        /// <summary>
        /// It is static so the key pair stays the same for every test and for ServiceFixture, which
        /// installs its public key as the trusted one.
        /// </summary>
        internal static readonly Signing Key = new Signing();
        readonly string _www = TempBasePath.NewFolder();
        readonly WebServices _server;

        public WebServicesTests()
        {
            TempBasePath.Create();
            _server = new WebServices(0, _www);
            // This overwrites the shared Constants, which is why ServiceTests point them back in
            // their own constructor.
            Constants.ServicesWebUrl = $"http://127.0.0.1:{_server.Port}";
            Constants.DefinitionsWebUrl = Constants.ServicesWebUrl + "/ccdb";
            Constants.SignaturePubKey = Key.PublicKey;
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public void SupportMessageWithAttachmentArrivesEncrypted()
        {
            // The 300-character attachment is expected to arrive base64-encoded under its file
            // name.
            var attachment = Path.Combine(_www, "scan.log");
            var log = new string('x', 300);
            File.WriteAllText(attachment, log);
            new WebClient().SendEmail(new Dictionary<string, object> { { "Message", "help" }, { "Attachments", new List<string> { attachment } } });

            // The test expects the server to have stored exactly one message under support.
            var body = File.ReadAllText(Directory.GetFiles(Path.Combine(_www, "support")).Single());
            // This is the expected plaintext: the message, plus each attachment as its name and
            // base64 data.
            var sent = new Dictionary<string, object> { { "Message", "help" }, { "Attachments", new[] { new Dictionary<string, string> { { "name", "scan.log" }, { "data", Convert.ToBase64String(Encoding.UTF8.GetBytes(log)) } } } } };
            // Not decoded: the body has the length of that message encrypted under any password.
            Assert.Equal(EncryptorHelper.Encrypt(sent.JsonSerialize(), "-").Length, body.Length);
            // The plain message text must not appear in the stored body.
            Assert.DoesNotContain("help", body);
        }

        [Fact]
        public void AppUpdateInfoIsReadAndTheInstallerDownloadedToTheSavePath()
        {
            Directory.CreateDirectory(Path.Combine(_www, "app_update"));
            File.WriteAllBytes(Path.Combine(_www, "app_update", "Setup.exe"), new byte[] { 1, 2, 3 });
            File.WriteAllText(Path.Combine(_www, "app_update", "update.json"), new AppUpdateEnvelopeModel { Update = new AppUpdateModel { Version = "9.0", UrlCCSetup = Constants.ServicesWebUrl + "/app_update/Setup.exe" } }.JsonSerialize());
            var savePath = TempBasePath.NewFolder();
            // The completion callback sets this, because the download runs asynchronously.
            var done = new ManualResetEventSlim();

            var update = new WebClient().GetAppUpdateInfo().JsonDeserialize<AppUpdateEnvelopeModel>().Update;
            // The installer is expected to be saved under its URL's file name in savePath.
            new WebClient().DownloadAppUpdate(update.UrlCCSetup, null, done.Set, savePath);

            Assert.True(done.Wait(10000));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(savePath, "Setup.exe")));

            // An installer that isn't there is not reported as downloaded.
            var missing = new WebClient();
            var called = false;
            var ended = new ManualResetEventSlim();
            // A missing installer must not trigger the completion callback. The test listens to
            // WClient's own completion event to know when the attempt has ended.
            missing.DownloadAppUpdate(Constants.ServicesWebUrl + "/app_update/Missing.exe", null, () => called = true, savePath);
            missing.WClient.DownloadFileCompleted += (s, e) => ended.Set();
            ended.Wait(10000);
            Assert.False(called);
        }

        [Fact]
        public void SettingsReplySignedWithTheKeyItCarriesIsRefused()
        {
            // This is a fresh key pair, not the trusted Key. The reply carries its public key next
            // to a signature that is valid for it.
            var signer = new Signing();
            Directory.CreateDirectory(Path.Combine(_www, "settings"));
            File.WriteAllText(Path.Combine(_www, "settings", "settings.php"), new Dictionary<string, string> { { "Token", "token" }, { "Signature", signer.Sign("token") }, { "SignaturePubKey", signer.PublicKey }, { "Data", EncryptorHelper.Encrypt("{}", "-") } }.JsonSerialize());

            // The reply must be refused with 'not valid', so verification cannot accept the key
            // the reply brings along.
            Assert.Equal("not valid", Assert.Throws<ApplicationException>(() => new WebClient().GetSettings()).Message);
        }

        [Fact]
        public void ReaderReadsASignedEncryptedList()
        {
            // The list is published under the base path's updates folder and read back. Line order
            // is not part of the check, hence the sort.
            Publish(Path.Combine(Constants.BasePath, "updates"), 1, "a.exe\nb.exe\n");

            Assert.Equal(new[] { "a.exe", "b.exe" }, new Reader().GetWhiteList().OrderBy(l => l));
        }

        [Theory]
        [InlineData(false, false, "new.exe")]
        [InlineData(true, false, "old.exe")]
        [InlineData(false, true, "old.exe")]
        public void UpdaterTakesANewerListOnlyWhenItsSignatureMatches(bool badSignature, bool ownKey, string expected)
        {
            // There is a local list at version 1 and a served list at version 2. A bad signature
            // signs the plaintext instead of the content, and ownKey signs with a foreign key that
            // files.json advertises. Only the well-signed newer list may replace the old one.
            Publish(Path.Combine(Constants.BasePath, "updates"), 1, "old.exe");
            Publish(Path.Combine(_www, "ccdb"), 2, "new.exe", badSignature, ownKey ? new Signing() : null);

            new Updater().Update();

            Assert.Equal(new[] { expected }, new Reader().GetWhiteList());
        }

        /// <summary>
        /// Writes files.json and one whitelist file, encrypted under the library's key for it and signed
        /// with the vendor's key, or with the signer's own key that files.json then carries.
        /// </summary>
        internal static void Publish(string folder, long version, string list, bool badSignature = false, Signing signer = null)
        {
            // The signer defaults to the trusted key.
            signer = signer ?? Key;
            var file = new FileModel { fileName = "wht.txt", func = "wht", hash = EncryptorHelper.Get256Hash(list) };
            // GetKey is a non-public instance method of Base, invoked by reflection on a Reader,
            // so the list is encrypted with the same key the library derives for this file entry.
            var key = (string)typeof(Base).GetMethod("GetKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Reader(), new object[] { file });
            var content = EncryptorHelper.Encrypt(list, key);
            // A good signature covers the encrypted content as written to disk, while badSignature
            // signs the plaintext instead.
            file.sig = signer.Sign(badSignature ? list : content);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file.fileName), content);
            // files.json lists the version, the signer's public key and the single file entry.
            File.WriteAllText(Path.Combine(folder, "files.json"), new FilesModel { version = version, pubkey = signer.PublicKey, files = { file } }.JsonSerialize());
        }
    }
}
