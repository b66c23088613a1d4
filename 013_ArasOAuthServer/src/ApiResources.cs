using System.Collections.Generic;
using IdentityServer4.Models;

namespace Aras.OAuth.Server
{
    /// <summary>
    /// One API resource per configured scope name, holding the scope of the same name, so a token
    /// for a scope names that scope as its audience and carries the user name and database claims
    /// that the grants issue.
    /// </summary>
    internal class ApiResources : List<ApiResource>
    {
        internal ApiResources(IEnumerable<string> scopes)
        {
            foreach (var scope in scopes)
            {
                Add(new ApiResource(scope, new[] { "username", "database" }));
            }
        }
    }
}
