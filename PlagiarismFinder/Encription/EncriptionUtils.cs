/*
 * Turns a string into Base64 of a random 16-byte IV followed by the AES ciphertext, and Decrypt
 * reverses that layout. Both sides build their key from the same fixed passphrase and salt, so
 * only a party with those values can read the messages.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PlagiarismFinder.Encription
{
    /// <summary>
    /// Encrypts the licensing messages with AES; the text travels as Base64, the random IV first.
    /// </summary>
    public static class EncriptionUtils
    {
        /// <summary>
        /// Passphrase and salt must match the server's, or neither side can decrypt the other.
        /// </summary>
        private const string Passphrase = "PlagiarismFinder.Licensing";
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("PlagiarismFinder.Salt");

        public static string Encrypt(string text)
        {
            using (var aes = CreateAes())
            using (var output = new MemoryStream())
            {
                // A new IV on every call makes the same text encrypt to different output.
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                // Disposing the CryptoStream writes the final padded block, which must happen
                // before output.ToArray.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string text)
        {
            // Invalid Base64 throws FormatException, and a wrong key or damaged data throws while
            // reading.
            byte[] data = Convert.FromBase64String(text);
            using (var aes = CreateAes())
            {
                // The default block size of 128 bits gives a 16-byte IV, matching what Encrypt
                // writes first.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var input = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Derives the key again on every call: 10000 PBKDF2 rounds yield 32 bytes, so the cipher
        /// is AES-256.
        /// </summary>
        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var derived = new Rfc2898DeriveBytes(Passphrase, Salt, 10000))
            {
                aes.Key = derived.GetBytes(32);
            }
            return aes;
        }
    }
}
