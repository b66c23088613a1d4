using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Aras.ConfigurableWebServices.Authentication
{
    /// <summary>
    /// Scans HTTP request headers to extract API key authentication information.
    /// </summary>
    internal sealed class ApiKeySourceHeadersScanner : IApiKeySourceHeadersScanner
    {
        /// <summary>
        /// Name of http request header with authentication information (Authorization header name).
        /// </summary>
        public const string HeaderNameDefault = "Authorization";

        /// <summary>
        /// Separator between authorization scheme (apikey) and data. A white space character used.
        /// </summary>
        private const string AuthorizationSchemeWithSeparator = ApiKey.AuthenticationScheme + " ";

        /// <summary>
        /// Headers to ignore when scanning for an API key.
        /// </summary>
        private static readonly HashSet<string> IgnoreHeaders = new(StringComparer.OrdinalIgnoreCase)
        {
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Accept             
            "Accept",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Accept-Encoding
            "Accept-Encoding",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Accept-Language
            "Accept-Language",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Connection
            "Connection",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Content-Length
            "Content-Length",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Content-Type
            "Content-Type",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Cookie
            "Cookie",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Host
            "Host",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Keep-Alive
            "Keep-Alive",
            // Custom header
            "Locale",
            // https://learn.microsoft.com/en-us/aspnet/core/signalr/publish-to-azure-web-app?view=aspnetcore-8.0#websockets-node
            "MS-ASPNETCORE-TOKEN",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Origin
            "Origin",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Referer
            "Referer",
            // Custom header
            "SOAPACTION",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Sec-Fetch-Dest
            "Sec-Fetch-Dest",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/Sec-Fetch-Mode
            "Sec-Fetch-Mode",
            // https://developer.mozilla.org/ru/docs/Web/HTTP/Reference/Headers/Sec-Fetch-Site
            "Sec-Fetch-Site",
            // Custom header
            "TIMEZONE_NAME",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/User-Agent
            "User-Agent",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/X-Forwarded-For
            "X-Forwarded-For",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/X-Forwarded-Proto
            "X-Forwarded-Proto",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/X-Forwarded-Proto
            "X-Original-Proto",
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Reference/Headers/X-Forwarded-For
            "X-Original-For",
        };

        /// <summary>
        /// Gets an API key from request headers.
        /// </summary>
        /// <param name="headers">Headers to scan.</param>
        /// <returns>An API key source. <c>null</c> if no API key found.</returns>
        public string GetApiKeySource(IHeaderDictionary headers)
        {
            // Step 1: Try Authorization header first - if it exists and is non-empty, use it
            if (CheckForAuthorizationHeader(headers))
            {
                // A non-empty Authorization header is final: if it lacks the "apikey " scheme, the
                // result is null and no other header is scanned.
                return GetApiKeyFromAuthorizationHeader(headers);
            }

            // Step 2: Fallback - check all other headers
            foreach (string headerValue in headers
                .Where(header => !IgnoreHeaders.Contains(header.Key))
                .Select(header => header.Value.FirstOrDefault()))
            {
                // Only the first value of each non-ignored header is examined. Headers are tried
                // in dictionary enumeration order, and the first match wins.
                if (!string.IsNullOrEmpty(headerValue))
                {
                    // The scheme form is checked before the bare prefix, so "apikey APIKEY_x"
                    // yields "APIKEY_x" rather than the whole value.
                    if (ValidateScheme(headerValue))
                    {
                        return RemoveScheme(headerValue);
                    }
                    else if (ValidatePrefix(headerValue))
                    {
                        // The bare form is returned unchanged, prefix included, which is the shape
                        // ApiKey.Parse expects.
                        return headerValue;
                    }
                }
            }

            // Returned when no header carries either form. The returned string is only a candidate
            // and has not been parsed.
            return null;
        }

        private static bool CheckForAuthorizationHeader(IHeaderDictionary headers)
        {
            // Requires both a key match (ignoring case) and a non-null, non-empty first value. An
            // Authorization header with an empty value falls through to the scan of other headers.
            return headers.Keys.Contains(HeaderNameDefault, StringComparer.OrdinalIgnoreCase) &&
                   !string.IsNullOrEmpty(headers[HeaderNameDefault].FirstOrDefault());
        }

        private static string GetApiKeyFromAuthorizationHeader(IHeaderDictionary headers)
        {
            // First() cannot throw here, because CheckForAuthorizationHeader already proved that a
            // non-empty first value exists.
            string authorizationHeader = headers[HeaderNameDefault].First();
            return ValidateScheme(authorizationHeader)
                ? RemoveScheme(authorizationHeader)
                : null;
        }

        private static bool ValidateScheme(string value)
        {
            // The trailing space is part of the match, so "apikey" alone or "apikeyX..." is not
            // treated as the scheme.
            return value.StartsWith(AuthorizationSchemeWithSeparator, StringComparison.OrdinalIgnoreCase);
        }

        private static string RemoveScheme(string value)
        {
            // This slices off only the scheme name. Trim then removes the separator space and any
            // extra whitespace, for example "apikey  APIKEY_ab " gives "APIKEY_ab".
            return value[ApiKey.AuthenticationScheme.Length..].Trim();
        }

        private static bool ValidatePrefix(string value)
        {
            // The prefix comparison ignores case, matching the check in ApiKey.Parse.
            return value.StartsWith(ApiKey.ApiKeyPrefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
