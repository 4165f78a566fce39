/*
 * AES helpers for the two secrets of the settings file (PFX_KEY, HTTPS_PASS): the key is derived
 * from the passphrase, and the result is Base64 text (salt, IV and cipher text) that fits one line.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Each cipher string is Base64 of 16 bytes of salt, then 16 bytes of IV, then the AES cipher
    /// text, so decryption needs only that string and the passphrase.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// A new random salt and IV on each call make the same text encrypt differently each time.
        /// PBKDF2 with 10000 iterations turns the passphrase and salt into a 32-byte AES-256 key,
        /// using the default CBC mode with PKCS7 padding. Example: 3 bytes of text pad to 16,
        /// giving 48 bytes in all, or 64 Base64 characters.
        /// </summary>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            using (Aes aes = Aes.Create())
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt, 10000))
            using (MemoryStream ms = new MemoryStream())
            {
                aes.Key = key.GetBytes(32);
                aes.GenerateIV();
                ms.Write(salt, 0, 16);
                ms.Write(aes.IV, 0, 16);
                // The CryptoStream must be disposed before ms.ToArray, because disposing it writes
                // the final padded block.
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plainText);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// It must use the same passphrase and iteration count as EncryptStringAES. A wrong
        /// passphrase normally fails the padding check with CryptographicException, and fewer than
        /// 32 decoded bytes fail in Array.Copy.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            byte[] all = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[16];
            byte[] iv = new byte[16];
            Array.Copy(all, 0, salt, 0, 16);
            Array.Copy(all, 16, iv, 0, 16);
            using (Aes aes = Aes.Create())
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt, 10000))
            using (ICryptoTransform dec = aes.CreateDecryptor(key.GetBytes(32), iv))
            {
                // The cipher text starts after the 32 bytes of salt and IV.
                byte[] data = dec.TransformFinalBlock(all, 32, all.Length - 32);
                return Encoding.UTF8.GetString(data);
            }
        }
    }
}
