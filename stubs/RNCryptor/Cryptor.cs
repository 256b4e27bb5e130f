// Stand-in for the RNCryptor package, which this registry does not serve. Written here from its
// callers (EncryptorHelper): password-based AES-256-CBC with an HMAC-SHA256 integrity check, in the
// public RNCryptor v3 data layout: version, options, encryption salt, HMAC salt, IV, ciphertext, HMAC.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RNCryptor
{
    internal static class Format
    {
        public const byte Version = 3;
        public const byte OptionsPassword = 1;
        public const int SaltLength = 8;
        public const int IvLength = 16;
        public const int HmacLength = 32;
        public const int HeaderLength = 2 + SaltLength * 2 + IvLength;

        public static byte[] Key(string password, byte[] salt)
        {
            using (var kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), salt, 10000))
            {
                return kdf.GetBytes(32);
            }
        }

        public static byte[] Hmac(byte[] key, byte[] data, int count)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data, 0, count);
            }
        }

        public static Aes Aes(byte[] key, byte[] iv)
        {
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }
    }

    public class Encryptor
    {
        public byte[] Encrypt(byte[] plain, string password)
        {
            var header = new byte[Format.HeaderLength];
            header[0] = Format.Version;
            header[1] = Format.OptionsPassword;
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(header, 2, header.Length - 2);
            }

            var encryptionSalt = header.Skip(2).Take(Format.SaltLength).ToArray();
            var hmacSalt = header.Skip(2 + Format.SaltLength).Take(Format.SaltLength).ToArray();
            var iv = header.Skip(2 + Format.SaltLength * 2).ToArray();
            byte[] cipher;
            using (var aes = Format.Aes(Format.Key(password, encryptionSalt), iv))
            using (var transform = aes.CreateEncryptor())
            {
                cipher = transform.TransformFinalBlock(plain, 0, plain.Length);
            }

            var message = header.Concat(cipher).ToArray();
            return message.Concat(Format.Hmac(Format.Key(password, hmacSalt), message, message.Length)).ToArray();
        }
    }

    public class Decryptor
    {
        /// <summary>
        /// Null when the data is not in this layout, is damaged, or the password is wrong.
        /// </summary>
        public byte[] Decrypt(byte[] encrypted, string password)
        {
            if (encrypted == null || encrypted.Length < Format.HeaderLength + Format.HmacLength + Format.IvLength
                || encrypted[0] != Format.Version || encrypted[1] != Format.OptionsPassword)
            {
                return null;
            }

            var messageLength = encrypted.Length - Format.HmacLength;
            var hmacSalt = encrypted.Skip(2 + Format.SaltLength).Take(Format.SaltLength).ToArray();
            var expected = Format.Hmac(Format.Key(password, hmacSalt), encrypted, messageLength);
            var difference = 0;
            for (var i = 0; i < Format.HmacLength; i++)
            {
                difference |= expected[i] ^ encrypted[messageLength + i];
            }
            if (difference != 0)
            {
                return null;
            }

            var encryptionSalt = encrypted.Skip(2).Take(Format.SaltLength).ToArray();
            var iv = encrypted.Skip(2 + Format.SaltLength * 2).Take(Format.IvLength).ToArray();
            try
            {
                using (var aes = Format.Aes(Format.Key(password, encryptionSalt), iv))
                using (var transform = aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(encrypted, Format.HeaderLength, messageLength - Format.HeaderLength);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
