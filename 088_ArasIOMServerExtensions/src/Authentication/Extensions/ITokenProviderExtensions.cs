/*
 * Lets callers get an access token synchronously by blocking on the provider's async method, with
 * no cancellation.
 */
using System.Threading;
using Aras.IOM.OAuth;

namespace Aras.IOM.ServerExtensions.Authentication.Extensions
{
    internal static class ITokenProviderExtensions
    {
        internal static string GetAccessToken(this ITokenProvider tokenProvider)
        {
            return tokenProvider.GetAccessTokenAsync(default(CancellationToken)).GetAwaiter().GetResult();
        }
    }
}
