// Stand-in for ASP.NET Identity's PasswordHasher and PasswordVerificationResult (not served). A hash is
// base64 of a 0 format byte, a 16-byte random salt and a 32-byte PBKDF2 (Rfc2898DeriveBytes, HMAC-SHA1,
// 1000 iterations) subkey; passwords are never stored plain.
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
        private const int SubkeySize = 32;
        private const int Iterations = 1000;

        public virtual string HashPassword(string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            using (var deriveBytes = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                var output = new byte[1 + SaltSize + SubkeySize];
                Buffer.BlockCopy(deriveBytes.Salt, 0, output, 1, SaltSize);
                Buffer.BlockCopy(deriveBytes.GetBytes(SubkeySize), 0, output, 1 + SaltSize, SubkeySize);
                return Convert.ToBase64String(output);
            }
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
            if (stored.Length != 1 + SaltSize + SubkeySize || stored[0] != 0)
            {
                return PasswordVerificationResult.Failed;
            }
            var salt = new byte[SaltSize];
            Buffer.BlockCopy(stored, 1, salt, 0, SaltSize);
            byte[] actual;
            using (var deriveBytes = new Rfc2898DeriveBytes(providedPassword, salt, Iterations))
            {
                actual = deriveBytes.GetBytes(SubkeySize);
            }
            int difference = 0;
            for (int i = 0; i < SubkeySize; i++)
            {
                difference |= actual[i] ^ stored[1 + SaltSize + i];
            }
            return difference == 0 ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }
    }
}
