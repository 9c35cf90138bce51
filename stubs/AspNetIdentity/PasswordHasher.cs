// Stand-in for Microsoft.AspNet.Identity's password hasher (not served on the package registry):
// salted PBKDF2 hashes, written as base64 of salt followed by the derived key.
using System;
using System.Security.Cryptography;

namespace Microsoft.AspNet.Identity
{
    public enum PasswordVerificationResult
    {
        Failed = 0,
        Success = 1,
        SuccessRehashNeeded = 2
    }

    public class PasswordHasher
    {
        private const int SaltSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        public virtual string HashPassword(string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            // Derives with SHA-256, 10000 iterations and no leading format byte, whereas
            // Microsoft.AspNet.Identity uses HMAC-SHA1, 1000 iterations and a leading zero byte,
            // so hashes made by one fail in the other.
            var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
            var output = new byte[SaltSize + KeySize];
            Buffer.BlockCopy(salt, 0, output, 0, SaltSize);
            Buffer.BlockCopy(key, 0, output, SaltSize, KeySize);
            return Convert.ToBase64String(output);
        }

        public virtual PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            if (hashedPassword == null || providedPassword == null)
            {
                return PasswordVerificationResult.Failed;
            }
            byte[] stored;
            try
            {
                stored = Convert.FromBase64String(hashedPassword);
            }
            catch (FormatException)
            {
                return PasswordVerificationResult.Failed;
            }
            if (stored.Length != SaltSize + KeySize)
            {
                return PasswordVerificationResult.Failed;
            }
            var salt = new byte[SaltSize];
            Buffer.BlockCopy(stored, 0, salt, 0, SaltSize);
            var key = Rfc2898DeriveBytes.Pbkdf2(providedPassword, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
            return CryptographicOperations.FixedTimeEquals(key, new ReadOnlySpan<byte>(stored, SaltSize, KeySize))
                ? PasswordVerificationResult.Success
                : PasswordVerificationResult.Failed;
        }
    }
}
