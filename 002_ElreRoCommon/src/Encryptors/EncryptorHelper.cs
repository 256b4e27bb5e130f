/*
 * Encrypts and decrypts text with the RNCryptor library, and computes SHA-256 hex digests of
 * strings and files. The static Encrypt and Decrypt create one shared EncryptorHelper on first use
 * and pass the call to its instance methods, whose default password is the hardware id read once
 * in the constructor. Ciphertext travels as Base64. Decryption returns an empty string and reports
 * to AppCenterHelper when the input is not Base64 or decrypts to no bytes.
 */
using ElreRo.Common.SystemInfo;
using RNCryptor;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ElreRo.Common.Encryptors
{
    public class EncryptorHelper
    {

        private static EncryptorHelper _helper;

        string pass = string.Empty;
        EncryptorHelper()
        {
            pass = SystemData.GetHardwareId();
        }

        public static string Encrypt(string data, string iPass = null)
        {
            if (_helper == null) _helper = new EncryptorHelper();
            return _helper.EncryptStr(data, iPass);
        }

        public static string Decrypt(string data, string iPass = null)
        {
            if (_helper == null) _helper = new EncryptorHelper();
            return _helper.DecryptStr(data, iPass);
        }

        string EncryptStr(string data, string iPass = null)
        {

            // Only null falls back to the hardware id, so a caller who passes an empty string gets
            // an empty password.
            var key = iPass ?? pass;
            return Convert.ToBase64String(new Encryptor().Encrypt(Encoding.UTF8.GetBytes(data), key));
        }

        string DecryptStr(string data, string iPass = null)
        {
            // Null or empty input returns an empty string at once, without reporting anything.
            if (string.IsNullOrEmpty(data)) return string.Empty;
            var key = iPass ?? pass;
            var decryptor = new RNCryptor.Decryptor();
            byte[] raw = null;
            try
            {
                raw = Convert.FromBase64String(data);
            }
            catch (Exception ex)
            {
                AppCenterHelper.TrackError(new ApplicationException($"Can't convertFrom base64 length{data.Length} ",ex)) ;
                return string.Empty;
            }
            var dec = decryptor.Decrypt(raw, key);
            // An empty plaintext also ends up here, so a value made by encrypting an empty string
            // decrypts to empty but is still reported as an error.
            if (dec == null || dec.Length < 1)
            {
                AppCenterHelper.TrackError(new ApplicationException($"Can't decrypt length{data.Length} "));
                return string.Empty;
            }
            return Encoding.UTF8.GetString(dec);
        }

        public static string Get256Hash(string input)
        {


            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each digest byte becomes two lowercase hex digits, for example 10 becomes
                    // "0a", so the 32-byte digest yields a 64-character string.
                    builder.Append(bytes[i].ToString("x2"));
                }

                return builder.ToString();
            }

        }

        /// <summary>
        /// Gives the same 64-character lowercase hex form as Get256Hash, but hashes the file's raw
        /// bytes streamed from disk rather than UTF-8 text.
        /// </summary>
        public static string GetFile256Hash(string filePath)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                using (FileStream fileStr = File.OpenRead(filePath))
                {
                    byte[] bytes = sha256Hash.ComputeHash(fileStr);

                    StringBuilder builder = new StringBuilder();

                    for (int i = 0; i < bytes.Length; i++)
                    {
                        builder.Append(bytes[i].ToString("x2"));
                    }

                    return builder.ToString();
                }
            }
        }

    }
}
