using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObmeLio
{
    /// <summary>
    /// AES encryption of a stored password under the master password. The key comes from the
    /// pass phrase and a random salt through PBKDF2; the result is Base64 of salt, IV and
    /// cipher text, so it can be kept in a TEXT column.
    /// </summary>
    class StringCipher
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] salt = RandomBytes(SaltSize);
            byte[] iv = RandomBytes(IvSize);
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);

            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(passPhrase, salt, Iterations))
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform encryptor = aes.CreateEncryptor(keyBytes.GetBytes(KeySize), iv))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    memoryStream.Write(salt, 0, salt.Length);
                    memoryStream.Write(iv, 0, iv.Length);
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                        cryptoStream.FlushFinalBlock();
                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Throws a CryptographicException when the pass phrase is not the one used to encrypt
        /// (the padding does not check out).
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] all = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Array.Copy(all, 0, salt, 0, SaltSize);
            Array.Copy(all, SaltSize, iv, 0, IvSize);

            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(passPhrase, salt, Iterations))
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(keyBytes.GetBytes(KeySize), iv))
                using (MemoryStream memoryStream = new MemoryStream(all, SaltSize + IvSize, all.Length - SaltSize - IvSize))
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
