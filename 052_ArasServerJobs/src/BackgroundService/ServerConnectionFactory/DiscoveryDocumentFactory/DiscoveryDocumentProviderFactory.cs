/*
 * Returns a new CacheableDiscoveryDocumentProvider for the given server URL on every call, keeping
 * no state of its own.
 */
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.Server.Jobs.BackgroundService.ServerConnectionFactory.DiscoveryDocumentFactory;

internal class DiscoveryDocumentProviderFactory : IDiscoveryDocumentProviderFactory
{
	public IDiscoveryDocumentProvider Create(string innovatorUrl)
	{
		return new CacheableDiscoveryDocumentProvider(innovatorUrl);
	}
}
