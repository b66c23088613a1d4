/*
 * Produces an uppercase hex string from two hashes of the joined parts, one unsalted and one with
 * the salt appended after every part.
 */
namespace Aras.Cryptography
{
    using System.Collections.Generic;
    using System.Text;

    internal static class HashStringHelper
    {
        internal static string CalculateHashString32(IEnumerable<string> parts, string salt = "")
        {
            string dataPart1 = string.Empty;
            string dataPart2 = string.Empty;
            foreach (string part in parts)
            {
                dataPart1 += part;
                // With parts a and b and salt s, dataPart2 becomes asbs; with the default empty
                // salt both halves are equal.
                dataPart2 += part + salt;
            }

            string hashPart1 = GetHashString16(dataPart1);
            string hashPart2 = GetHashString16(dataPart2);
            return hashPart1 + hashPart2;
        }

        private static string GetHashString16(string input)
        {
            return System.BitConverter.ToString(((IHashAlgorithmBuilder)new XxHash64AlgorithmBuilder()).Build().ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty);
        }
    }
}
