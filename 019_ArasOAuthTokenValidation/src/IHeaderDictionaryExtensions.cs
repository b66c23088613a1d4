/*
 * Reads the first value of a header, or null when the header is absent; later values of a repeated
 * header are ignored.
 */
using Microsoft.AspNetCore.Http;

using System.Linq;

namespace Aras.OAuth.TokenValidation
{
    internal static class IHeaderDictionaryExtensions
    {
        internal static string? Get(this IHeaderDictionary header, string key)
        {
            var result = header[key];

            return result.FirstOrDefault();
        }
    }
}
