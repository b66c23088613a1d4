/*
 * Lets callers get a discovery document synchronously by blocking on the provider's async method,
 * with no cancellation.
 */
using System.Threading;
using Aras.IOM.OAuth;

namespace Aras.IOM.ServerExtensions.Authentication
{
    internal static class IDiscoveryDocumentProviderExtensions
    {
        internal static DiscoveryDocument GetDiscoveryDocument(this IDiscoveryDocumentProvider provider)
        {
            return provider.GetDiscoveryDocumentAsync(default(CancellationToken)).GetAwaiter().GetResult();
        }
    }
}
