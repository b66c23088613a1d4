/*
 * Builds and reads the $skiptoken text for server-driven paging; a token parsed from a request and
 * the one GetTokenForNextLink writes share the Page(skip,max) form.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Aras.Server.OData
{
    /// <summary>
    /// Server-driven paging token "Page(skip,maxpagesize)": how many items the previous pages
    /// took and the page size chosen for the first page.
    /// </summary>
    public struct SkipToken
    {
        private static readonly Regex TokenFormat = new Regex(@"^Page\((?<skip>\d+),(?<max>\d+)\)$", RegexOptions.Compiled);

        public SkipToken(int skip, int maxPageSize)
        {
            Skip = skip;
            MaxPageSize = maxPageSize;
        }

        public SkipToken(string token)
        {
            var match = TokenFormat.Match(token ?? string.Empty);
            // Only the exact form Page(20,10) is accepted. Spaces, signs, a zero page size, a null
            // token or numbers too large for int all throw. A skip of 0 is allowed.
            if (!match.Success || !int.TryParse(match.Groups["skip"].Value, out var skip) || !int.TryParse(match.Groups["max"].Value, out var max) || max <= 0)
            {
                throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid value \"{0}\" for \"$skiptoken\" query option", token));
            }
            Skip = skip;
            MaxPageSize = max;
        }

        public int Skip { get; }

        public int MaxPageSize { get; }

        /// <summary>
        /// Moves on by one page and keeps the page size, so Page(20,10) gives Page(30,10).
        /// </summary>
        public string GetTokenForNextLink() => string.Format(CultureInfo.InvariantCulture, "Page({0},{1})", Skip + MaxPageSize, MaxPageSize);
    }
}
