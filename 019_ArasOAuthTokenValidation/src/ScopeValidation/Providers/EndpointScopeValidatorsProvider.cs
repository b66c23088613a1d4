/*
 * Supplies scope validators attached to the matched endpoint, such as RequiredScopesAttribute
 * instances, in metadata order.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.TokenValidation.ScopeValidation.Providers
{
    internal sealed class EndpointScopeValidatorsProvider : IScopeValidatorsProvider
    {
        public IEnumerable<IScopeValidator> GetScopeValidators(HttpContext httpContext)
        {
            var endpoint = httpContext.GetEndpoint();
            var orderedMetadata = endpoint?.Metadata.GetOrderedMetadata<IScopeValidator>();

            // With no endpoint selected, this yields an empty sequence, which makes the middleware
            // fall back to configured rules.
            return orderedMetadata ?? Enumerable.Empty<IScopeValidator>();
        }
    }
}
