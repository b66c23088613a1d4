/*
 * Creates a Guid from 16 cryptographically random bytes, with no version or variant bits set
 * afterwards.
 */
namespace Aras.Cryptography
{
    using System;
    using System.Security.Cryptography;

    internal static class SecureGuid
    {
        public static Guid NewGuid()
        {
            byte[] buffer = new byte[16];
            using (RandomNumberGenerator randomNumbergGenerator = RandomNumberGenerator.Create())
            {
                randomNumbergGenerator.GetBytes(buffer);
            }

            return new Guid(buffer);
        }
    }
}
