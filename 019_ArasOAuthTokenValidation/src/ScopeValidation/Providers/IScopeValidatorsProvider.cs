/*
 * Source of scope validators for a request. An empty or null result means the source does not
 * cover the request.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.TokenValidation.ScopeValidation.Providers
{
    internal interface IScopeValidatorsProvider
    {
        IEnumerable<IScopeValidator> GetScopeValidators(HttpContext httpContext);
    }
}
