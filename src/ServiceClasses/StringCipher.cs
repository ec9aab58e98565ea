/*
 * Encrypts and decrypts UTF-16 strings with AES, carrying ciphertext as base64. Both directions
 * get their transform from GetCryptoTransform, so decryption succeeds only with the same shared
 * secret used to encrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ExamCreator.ServiceClasses
{
    public class StringCipher
    {
        public static string Encrypt(string plainText, string sharedSecret)
        {
            byte[] plaintText = Encoding.Unicode.GetBytes(plainText);
            using (var encryptor = GetCryptoTransform(sharedSecret, isDecryptor: false))
            {
                var outputBuffer = encryptor.TransformFinalBlock(plaintText, 0, plaintText.Length);
                return Convert.ToBase64String(outputBuffer);
            }
        }

        public static string Decrypt(string cipherText, string sharedSecret)
        {
            byte[] toEncryptArray = Convert.FromBase64String(cipherText);
            using (var decryptor = GetCryptoTransform(sharedSecret, isDecryptor: true))
            {
                var outputBuffer = decryptor.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                // Decodes as UTF-16 to match Encrypt; a wrong secret usually throws
                // CryptographicException on padding before this point.
                return Encoding.Unicode.GetString(outputBuffer);
            }
        }

        private static ICryptoTransform GetCryptoTransform(string passwordString, bool isDecryptor)
        {
            SHA256CryptoServiceProvider provider = new SHA256CryptoServiceProvider();
            // The key is the first 16 bytes of the SHA-256 digest of the UTF-16 secret, giving
            // AES-128. The iv array is filled identically in both directions, which decryption
            // needs to reverse encryption.
            byte[] passwordBytes = provider.ComputeHash(Encoding.Unicode.GetBytes(passwordString));

            byte[] key = new byte[16], iv = new byte[16];
            Buffer.BlockCopy(passwordBytes, 0, key, 0, 16);
            if (isDecryptor)
            {
                return new AesCryptoServiceProvider().CreateDecryptor(key, iv);
            }
            return new AesCryptoServiceProvider().CreateEncryptor(key, iv);
        }
    }
}
