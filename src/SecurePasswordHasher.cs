using System;
using System.Security.Cryptography;

namespace ObmeLio
{
    /// <summary>
    /// Salted PBKDF2 hash of the master password. The stored text is
    /// "$OBHASH$V1$iterations$" followed by Base64 of the salt and the hash.
    /// </summary>
    class SecurePasswordHasher
    {
        private const string Prefix = "$OBHASH$V1$";
        private const int SaltSize = 16;
        private const int HashSize = 20;
        private const int Iterations = 10000;

        public static string Hash(string password)
        {
            byte[] salt = new byte[SaltSize];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }

            byte[] hash;
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                hash = pbkdf2.GetBytes(HashSize);
            }

            byte[] hashBytes = new byte[SaltSize + HashSize];
            Array.Copy(salt, 0, hashBytes, 0, SaltSize);
            Array.Copy(hash, 0, hashBytes, SaltSize, HashSize);

            return Prefix + Iterations + "$" + Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// Hashes the password with the stored salt and iteration count and compares every byte.
        /// </summary>
        public static bool Verify(string password, string hashedPassword)
        {
            string[] parts = hashedPassword.Replace(Prefix, "").Split('$');
            int iterations = int.Parse(parts[0]);
            byte[] hashBytes = Convert.FromBase64String(parts[1]);

            byte[] salt = new byte[SaltSize];
            Array.Copy(hashBytes, 0, salt, 0, SaltSize);

            byte[] hash;
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                hash = pbkdf2.GetBytes(HashSize);
            }

            int diff = 0;
            for (int i = 0; i < HashSize; i++)
            {
                diff |= hashBytes[i + SaltSize] ^ hash[i];
            }
            return diff == 0;
        }
    }
}
