/*
 * Builds random strings by filling a byte buffer from the cryptographic random number generator
 * and turning each byte into one character of the given charset; Base62 applies this to the 62
 * digits and letters.
 */
using System;
using System.Security.Cryptography;

namespace Aras.ConfigurableWebServices
{
    internal static class RandomString
    {
        public const string Base62Charset = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        public const string LengthRule = "Length must be greater than zero.";

        public const string CharsetRule = "Charset cannot be null or empty.";

        public static string Generate(int length, string charset)
        {
            // Zero or negative lengths are rejected before any buffer is allocated.
            if (length <= 0)
            {
                throw new ArgumentException(LengthRule, nameof(length));
            }

            if (string.IsNullOrEmpty(charset))
            {
                throw new ArgumentException(CharsetRule, nameof(charset));
            }

            byte[] bytes = new byte[length];
            RandomNumberGenerator.Fill(bytes);

            char[] result = new char[length];
            for (int i = 0; i < length; i++)
            {
                // Each byte (0–255) is reduced modulo the charset length, e.g. byte 200 with 62
                // characters gives index 14, which is 'E'.
                result[i] = charset[bytes[i] % charset.Length];
            }

            return new string(result);
        }

        public static string Base62(int length)
        {
            return Generate(length, Base62Charset);
        }
    }
}
