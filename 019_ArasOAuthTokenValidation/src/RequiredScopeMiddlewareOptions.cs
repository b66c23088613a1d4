/*
 * Carries the configured scope rules to the middleware; the provider scans them in list order.
 */
using System.Collections.Generic;

namespace Aras.OAuth.TokenValidation
{
    internal class RequiredScopeMiddlewareOptions
    {
        internal IEnumerable<RequiredScope> RequiredScopes { get; set; } = null!;
    }
}
