/*
 * Checks that EncryptorHelper round-trips text only with the right password and hashes text and
 * files with SHA-256.
 */
using ElreRo.Common.Encryptors;
using System.IO;
using Xunit;

namespace ElreRo.Tests
{
    public class EncryptorHelperTests
    {
        [Fact]
        public void EncryptedTextReadsBackOnlyWithItsPassword()
        {
            var encrypted = EncryptorHelper.Encrypt("settings", "password");

            Assert.NotEqual("settings", encrypted);
            Assert.Equal("settings", EncryptorHelper.Decrypt(encrypted, "password"));
            // A wrong password gives an empty string rather than an exception.
            Assert.Equal(string.Empty, EncryptorHelper.Decrypt(encrypted, "other password"));
            Assert.Equal("settings", EncryptorHelper.Decrypt(EncryptorHelper.Encrypt("settings")));
        }

        [Fact]
        public void HashesTextAndFileWithSha256()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");

            // Expects the lowercase hex SHA-256 digest of "abc"; the file test then requires the
            // same digest for a file holding those bytes.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", EncryptorHelper.Get256Hash("abc"));
            Assert.Equal(EncryptorHelper.Get256Hash("abc"), EncryptorHelper.GetFile256Hash(file));
        }
    }
}
