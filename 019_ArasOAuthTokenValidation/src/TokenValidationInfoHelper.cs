/*
 * Reads the token validation info from Items, or returns null when absent. A stored object of
 * another type makes the cast throw.
 */
using Microsoft.AspNetCore.Http;

using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    internal class TokenValidationInfoHelper
    {
        internal static TokenValidationInfo? Get(HttpContext context)
        {
            return context.Items.TryGetValue(Constants.OwinEnvironment.TokenValidationInfo, out object? tokenValidationInfo)
                ? (TokenValidationInfo?)tokenValidationInfo
                : null;
        }
    }
}
