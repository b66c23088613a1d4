/*
 * Appends "/" when a non-null string lacks one; "a/b" becomes "a/b/", and null is returned
 * unchanged.
 */
using System;

namespace Aras.OAuth.Server
{
    internal static class StringExtensions
    {
        internal static string EnsureTrailingSlash(this string url)
        {
            if (url != null && !url.EndsWith("/", StringComparison.Ordinal))
            {
                return url + "/";
            }

            return url;
        }
    }
}
