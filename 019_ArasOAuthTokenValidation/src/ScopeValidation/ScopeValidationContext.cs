/*
 * Input to scope validators: the token's scopes and the current HttpContext, both filled in by
 * RequiredScopeMiddleware.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.TokenValidation.ScopeValidation
{
    internal sealed class ScopeValidationContext
    {
        public IEnumerable<string> RequestScopes { get; set; } = null!;

        public HttpContext HttpContext { get; set; } = null!;
    }
}
