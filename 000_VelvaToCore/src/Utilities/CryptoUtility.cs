/*
 * Checks both inputs, decodes the base64, splits off the IV, derives the key and streams the
 * decryption into UTF-8 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// Decrypts licence-server replies: base64 of a 16-byte IV followed by AES-256-CBC
    /// (PKCS7) cipher text, keyed with SHA-256 of the app's secret key.
    /// </summary>
    public static class CryptoUtility
    {
        public static string Decrypt(string cipherText, string key)
        {
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentException("Nothing to decrypt.", nameof(cipherText));
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("A key is required.", nameof(key));

            // Surrounding whitespace and double quotes are removed so a reply read as a JSON
            // string literal still decodes; bad base64 throws FormatException.
            byte[] data = Convert.FromBase64String(cipherText.Trim().Trim('"'));
            // Sixteen bytes or fewer leave no cipher text after the IV.
            if (data.Length <= 16)
                throw new CryptographicException("The cipher text is too short.");

            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                // SHA-256 gives 32 bytes, which selects AES-256 whatever the key's length.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                var iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, 16);
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // The stream starts at offset 16 so the IV is not decrypted. A wrong key usually
                // fails the PKCS7 check and throws CryptographicException while reading.
                using (var decryptor = aes.CreateDecryptor())
                using (var stream = new MemoryStream(data, 16, data.Length - 16))
                using (var crypto = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
