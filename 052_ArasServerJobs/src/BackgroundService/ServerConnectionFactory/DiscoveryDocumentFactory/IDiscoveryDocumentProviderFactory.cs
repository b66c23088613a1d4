/*
 * Creates a discovery document provider bound to one server URL.
 */
using Aras.IOM.OAuth;

namespace Aras.Server.Jobs.BackgroundService.ServerConnectionFactory.DiscoveryDocumentFactory;

internal interface IDiscoveryDocumentProviderFactory
{
	IDiscoveryDocumentProvider Create(string innovatorUrl);
}
