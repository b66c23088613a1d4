/*
 * Converts between a raw token and a header value carrying the "Bearer " prefix. TryParse strips
 * and checks the prefix, Parse turns a failed TryParse into an exception, and Build does the
 * reverse.
 */
using System;

namespace Aras.OAuth.Model
{
    internal static class BearerToken
    {
        private const string _bearerWithSpace = "Bearer ";

        internal static string Parse(string value)
        {
            string token;
            if (!TryParse(value, out token))
            {
                throw new ArgumentException("Header value is invalid.");
            }

            return token;
        }

        internal static bool TryParse(string value, out string token)
        {
            token = string.Empty;
            if (value == null)
            {
                return false;
            }

            // The prefix match ignores case but needs the trailing space, so "bearer abc" parses
            // to "abc", while "Bearer" alone or "Basicabc" fails.
            if (!value.StartsWith(_bearerWithSpace, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            token = value.Substring(_bearerWithSpace.Length).Trim();
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            return true;
        }

        internal static string Build(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Token value can not be null or empty.");
            }

            return $"{_bearerWithSpace}{token}";
        }
    }
}
