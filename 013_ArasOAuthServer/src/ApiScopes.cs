using System.Collections.Generic;
using ApiScope = IdentityServer4.Models.Scope;

namespace Aras.OAuth.Server
{
    /// <summary>
    /// One scope per configured scope name, carrying the user name and database claims.
    /// </summary>
    internal class ApiScopes : List<ApiScope>
    {
        internal ApiScopes(IEnumerable<string> scopes)
        {
            foreach (var scope in scopes)
            {
                Add(new ApiScope(scope, new[] { "username", "database" }));
            }
        }
    }
}
