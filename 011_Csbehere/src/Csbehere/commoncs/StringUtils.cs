using System;
using System.Security.Cryptography;
using System.Text;

namespace Csbehere.commoncs
{
    /// <summary>
    /// The password hashing of the person entity (006 person.SetPassword): a random salt, and the
    /// SHA-256 of the UTF-8 bytes of salt + password.
    /// </summary>
    public static class StringUtils
    {
        public static string GenerateSalt()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }

        public static byte[] GetSha256HashDataAsBytes(string data)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(data));
        }
    }
}
