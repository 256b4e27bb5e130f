using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ElreRo.Tests
{
    /// <summary>
    /// An RSA key of the test's own, to sign data the way the vendor's servers do.
    /// </summary>
    public sealed class Signing
    {
        private readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider(2048);

        public string Sign(string data) =>
            Convert.ToBase64String(_rsa.SignData(Encoding.UTF8.GetBytes(data), CryptoConfig.MapNameToOID("SHA256")));

        /// <summary>
        /// The public key as Base64 of its DER SubjectPublicKeyInfo, the form RSAHelper reads.
        /// </summary>
        public string PublicKey
        {
            get
            {
                var key = _rsa.ExportParameters(false);
                var rsaKey = Der(0x30, Der(0x02, new byte[] { 0 }.Concat(key.Modulus).ToArray()), Der(0x02, key.Exponent));
                var algorithm = new byte[] { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
                return Convert.ToBase64String(Der(0x30, algorithm, Der(0x03, new byte[] { 0 }.Concat(rsaKey).ToArray())));
            }
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            var content = parts.SelectMany(p => p).ToArray();
            var length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }
    }
}
