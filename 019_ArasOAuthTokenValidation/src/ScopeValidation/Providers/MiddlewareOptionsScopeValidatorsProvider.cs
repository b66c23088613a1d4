/*
 * Turns the configured RequiredScope rules into a validator for the current request. It matches
 * each rule's URL and SOAP action against the request path and the first SOAPAction header value.
 * Only the first matching rule applies, and it yields a single validator that requires that rule's
 * scope name.
 */
using Microsoft.AspNetCore.Http;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.OAuth.TokenValidation.ScopeValidation.Providers
{
    internal sealed class MiddlewareOptionsScopeValidatorsProvider : IScopeValidatorsProvider
    {
        private const string SoapAction = "SOAPAction";

        private readonly RequiredScopeMiddlewareOptions _options;

        public MiddlewareOptionsScopeValidatorsProvider(RequiredScopeMiddlewareOptions options)
        {
            _options = options;
        }

        public IEnumerable<IScopeValidator> GetScopeValidators(HttpContext httpContext)
        {
            var endpoint = httpContext.Request.Path.Value!;
            var action = httpContext.Request.Headers.Get(SoapAction);

            // Order matters: a rule with neither URL nor SOAP action matches everything, so any
            // rule placed after it is never reached.
            foreach (var requiredScope in _options.RequiredScopes)
            {
                if (IsUrlAndSoapActionMatched(requiredScope, endpoint, action))
                {
                    return new[] { new RequiredScopesValidator(requiredScope.Name) };
                }
            }

            return Enumerable.Empty<IScopeValidator>();
        }

        private static bool IsUrlAndSoapActionMatched(RequiredScope requiredScope, string url, string? soapAction)
        {
            bool isUrlMatched = IsPathMatched(requiredScope.OnUrl, url);
            bool isSoapActionMatched = IsPathMatched(requiredScope.OnSoapAction, soapAction);

            return isUrlMatched && isSoapActionMatched;
        }

        private static bool IsPathMatched(string? value, string? requestPathValue)
        {
            // An empty or null rule value is a wildcard. Otherwise the comparison is whole-string
            // and case-insensitive, so "/Api/Items" matches "/api/items" but not "/api/items/1". A
            // rule with a SOAP action never matches a request that has no SOAPAction header.
            return string.IsNullOrEmpty(value) || string.Equals(value, requestPathValue, StringComparison.OrdinalIgnoreCase);
        }
    }
}
