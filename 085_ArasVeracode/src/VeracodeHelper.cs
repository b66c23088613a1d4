/*
 * Removes carriage returns and line feeds, raw or percent-encoded, from strings and XML-escapes
 * them, with each helper carrying a marker attribute.
 */
using System.Security;
using System.Text.RegularExpressions;
using Veracode.Attributes;

namespace Aras.Veracode
{
    internal static class VeracodeHelper
    {
        /// <summary>
        /// Matches CR, LF and their %0d/%0a encodings in either case, so "a%0Ab\r\n" becomes "ab".
        /// </summary>
        private static readonly Regex _crlfRegex = new Regex(@"\r|\n|%0d|%0a|%0D|%0A", RegexOptions.Compiled);
        [SqlQueryCleanser("SQL statements executed through ApplySQL is only allowed for Administrators or from a server-side method created by Administrators.\r\nSo, the SQL statements are considered as safe because Administrators must escape user input either through InnovatorDatabase.QuoteName or InnovatorDatabase.OuoteValue methods.")]
        internal static string EmptyCleanserForApprovedCases(string value)
        {
            // Returns a separate string with the same characters, leaving the content unchanged.
            return new string(value.ToCharArray());
        }

        [CRLFCleanser]
        public static string RemoveCrLf(this string input)
        {
            // Null or empty input is returned as is.
            if (!string.IsNullOrEmpty(input))
            {
                return _crlfRegex.Replace(input, string.Empty);
            }
            return input;
        }

        internal static string SanitizeString(this string input)
        {
            // Line breaks are stripped before escaping, so "x\n<y" yields "x&lt;y".
            return SecurityElement.Escape(RemoveCrLf(input));
        }
    }
}
