/*
 * Contract for getting the discovery document asynchronously, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Aras.IOM.OAuth
{
    public interface IDiscoveryDocumentProvider
    {
        Task<DiscoveryDocument> GetDiscoveryDocumentAsync(CancellationToken cancellationToken = default);
    }
}
