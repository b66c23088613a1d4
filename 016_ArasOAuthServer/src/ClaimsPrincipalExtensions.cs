/*
 * Turns a claims principal into a JSON string that holds its primary identity's authentication
 * type and every claim as a type/value pair.
 */
using System.Linq;
using System.Security.Claims;
using Newtonsoft.Json;

namespace Aras.OAuth.Server
{
    internal static class ClaimsPrincipalExtensions
    {
        internal static string ToJson(this ClaimsPrincipal claimsPrincipal)
        {
            // Each claim gets its own dictionary, so repeated claim types stay as separate array
            // entries.
            System.Collections.Generic.IEnumerable<System.Collections.Generic.Dictionary<string, string>> claims = claimsPrincipal.Claims.Select(claim => new System.Collections.Generic.Dictionary<string, string> { { "type", claim.Type }, { "value", claim.Value } });

            return JsonConvert.SerializeObject
            (
                new System.Collections.Generic.Dictionary<string, object>
                {
                    { "authentication_type", claimsPrincipal.Identity.AuthenticationType },
                    { "claims", claims }
                }
            );
        }
    }

}
