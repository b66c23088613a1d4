/*
 * Builds a server connection that acts as a given user. It reads the server's discovery document
 * to find the token endpoint and creates a token provider that impersonates the login for the
 * database. It then wraps these in an HTTP connection whose timeouts come from the job options.
 */
using Aras.Server.Jobs.BackgroundService.ServerConnectionFactory.DiscoveryDocumentFactory;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.Mediator;
using Microsoft.Extensions.Options;
using Aras.Server.Jobs.Configuration;

namespace Aras.Server.Jobs.BackgroundService.ServerConnectionFactory;

internal class CreateServerConnectionHandler : IActionHandlerAsync<CreateServerConnection, IServerConnection>
{
	private readonly ITokenProviderFactory _tokenProviderFactory;
	private readonly IDiscoveryDocumentProviderFactory _discoveryDocumentProviderFactory;
	private readonly JobServiceOptions _jobServiceOptions;

	public CreateServerConnectionHandler(ITokenProviderFactory tokenProviderFactory,
		IDiscoveryDocumentProviderFactory discoveryDocumentProviderFactory, IOptions<JobServiceOptions> options)
	{
		_tokenProviderFactory = tokenProviderFactory;
		_discoveryDocumentProviderFactory = discoveryDocumentProviderFactory;
		_jobServiceOptions = options.Value;
	}

	public async Task<IServerConnection> InvokeAsync(CreateServerConnection action, CancellationToken cancellationToken)
	{
		// The discovery document is asked for on every call; the provider answers it from its
		// caches once the server's URLs and document have been read.
		var discoveryDocument =
			await _discoveryDocumentProviderFactory.Create(action.InnovatorUrl).GetDiscoveryDocumentAsync(cancellationToken);

		// The token provider is tied to one login and database, so each call builds its own
		// connection.
		var tokenProvider = _tokenProviderFactory.CreateImpersonateTokenProvider(
			discoveryDocument.TokenEndpoint,
			action.LoginName,
			action.Database);

		var connection = IomFactory.CreateHttpServerConnection(action.InnovatorUrl, tokenProvider, ProtocolType.HTTP);
		// The request timeout and the read/write timeout both use the same TimeOut setting, which
		// the validator requires to be greater than zero.
		connection.Timeout = _jobServiceOptions.TimeOut;
		connection.ReadWriteTimeout = _jobServiceOptions.TimeOut;

		return connection;
	}
}
