/*
 * Generates and validates item ids, which are 32 uppercase hexadecimal characters. New ids come
 * from random GUIDs, and deterministic ids come from hashing concatenated string parts. Static
 * helpers check single ids or comma-separated lists before use, returning copies, filtered lists
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aras.Cryptography;
using Veracode.Attributes;

namespace Aras.Server.Core
{
    internal class GuidModuleInternal : Abstractions.Internal.IGuidModule
    {
        private const string IdRegexPattern = "^[0-9A-F]{32}$";

        public string NewId()
        {
            // The "N" format has no hyphens, so the result is exactly 32 hex digits, and
            // uppercasing makes it match IdRegexPattern.
            return Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture)
                .ToUpper(CultureInfo.InvariantCulture);
        }

        public string GenerateNewGuidEx(long quantity)
        {
            var result = new StringBuilder();
            if (quantity > 0)
            {
                result.Append(this.NewId());
            }

            // The first id is appended without a separator, so the loop starts at 2. Quantity 3
            // yields "A;B;C", and zero or a negative quantity yields an empty string.
            for (long i = 2; i <= quantity; i++)
            {
                result.Append(';');
                result.Append(this.NewId());
            }

            return result.ToString();
        }

        public string CalculateDeterministicId(IEnumerable<string> parts, string salt = "")
        {
            return CalculateHashString32(parts, salt);
        }
        
        private static readonly Regex IdRegex = new Regex(IdRegexPattern, RegexOptions.Compiled);

        public static bool IsIdValid(string itemId, bool doThrowException)
        {
            var isMatch = itemId != null && itemId.Length == 32 && IdRegex.IsMatch(itemId);
            // A null, wrong-length or non-matching id returns false, unless doThrowException is
            // set, in which case it throws instead.
            return doThrowException && !isMatch
                ? throw new ArgumentException($"\"{itemId}\" is not a valid id")
                : isMatch;
        }

        internal static bool IsIdListStandard(IList<string> idsList)
        {
            if (idsList == null || idsList.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < idsList.Count; i++)
            {
                var id = idsList[i];

                // Entries must be 32 to 34 characters before trimming and exactly 32 or 34 after.
                // A 33-character id with one space trims to 32 and is written back into the list.
                // A failure returns false but leaves earlier entries already trimmed.
                if (string.IsNullOrEmpty(id) || id.Length < 32 || id.Length > 34)
                {
                    return false;
                }

                var idTrimmed = id.Trim();

                if (idTrimmed.Length != 32 && idTrimmed.Length != 34)
                {
                    return false;
                }

                if (idTrimmed.Length != id.Length)
                {
                    idsList[i] = idTrimmed;
                }
            }

            return true;
        }

        [SqlQueryCleanserAttribute("Validates id against ^[0-9A-F]{32}$ regex. Throws an exception or returns null if id does not match the regex. Otherwise, returns a copy of id.")]
        internal static string GetValidId(string id, bool doThrowException)
        {
            string result = null;
            if (IsIdValid(id, doThrowException))
            {
                // Returns a new string instance rather than the argument itself.
                result = new string(id.ToCharArray());
            }

            return result;
        }

        [SqlQueryCleanserAttribute("Validates each id of comma separated id list against ^[0-9A-F]{32}$ regex. Returns new id list which contains only valid ids, or returns null if there are no valid ids. Also can throws an exception if at least one id is invalid.")]
        internal static string GetValidIdList(string idList, bool doThrowException)
        {
            var validIdlist = GetValidIdListAsIEnumerable(idList, doThrowException);
            // Callers get null, not an empty string, when no id survives. The lazy sequence is
            // enumerated twice here, once by Any and once by Join.
            var result = !validIdlist.Any() ? null : string.Join(",", validIdlist);
            return result;
        }

        internal static IEnumerable<string> GetValidIdListAsIEnumerable(string idList, bool doThrowException)
        {
            // Evaluation is lazy. Spaces and single quotes are stripped, so "'A…', 'B…'" parses.
            // Invalid ids are dropped, or throw at enumeration time if doThrowException is set.
            var ids = idList.Split(',')
                .Select(id => id.Trim(' ', '\''));
            
            return ids
                .Select(id => GetValidId(id, doThrowException))
                .Where(id => !string.IsNullOrEmpty(id));
        }

        internal static IEqualityComparer<string> EqualityComparer => StringComparer.OrdinalIgnoreCase;

        /// <summary>
        /// Gets the first id from idList.
        /// If id is quoted, trims quotes.
        /// </summary>
        /// <param name="idList">Id list.</param>
        internal static string GetSingleIdFromIdList(string[] idList)
        {
            var id = idList[0];

            // Remove quotes from id
            if (id.Length == 34 && id.StartsWith("'", StringComparison.Ordinal) && id.EndsWith("'", StringComparison.Ordinal))
            {
                id = id.Substring(1, id.Length - 2);
            }

            return id;
        }

        private static string CalculateHashString32(IEnumerable<string> parts, string salt = "")
        {
            var data = string.Empty;
            var salted = string.Empty;
            foreach (var part in parts)
            {
                data += part;
                // For parts ["a","b"] and salt "s", data is "ab" and salted is "asbs". With an
                // empty salt both strings are equal, and so are both halves of the result.
                salted = salted + part + salt;
            }

            return GetHashString16(data) + GetHashString16(salted);
        }

        private static string GetHashString16(string input)
        {
            IHashAlgorithmProvider hashProvider = new HashAlgorithmProvider();
            var hash = hashProvider.CreateXxHash64Algorithm();
            var hashBytes = hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            // BitConverter.ToString gives uppercase hex pairs separated by dashes, and removing
            // the dashes leaves plain hex.
            return BitConverter.ToString(hashBytes).Replace("-", string.Empty, StringComparison.Ordinal);
        }
    }
}
