using System;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.IOM.ServerExtensions.Extensions;
using Aras.Veracode;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Aras.IOM.ServerExtensions
{
	/// <summary>
	/// Opens and closes impersonated, logged-in connections. Each CreateConnection call performs a
	/// new login.
	/// </summary>
	internal class HttpServerConnectionManager : IHttpServerConnectionManager
	{
		private readonly IDiscoveryDocumentProvider _discoveryDocumentProvider;
		private readonly ServerConnectionConfiguration _serverConnectionConfiguration;
		private readonly ITokenProviderFactory _tokenProviderFactory;
		private readonly IHttpServerConnectionCreator _httpServerConnectionCreator;
		private readonly ILogger<HttpServerConnectionManager> _logger;

		public HttpServerConnectionManager(
			IOptions<ServerConnectionConfiguration> serverConnectionConfiguration,
			IDiscoveryDocumentProvider discoveryDocumentProvider,
			ITokenProviderFactory tokenProviderFactory,
			IHttpServerConnectionCreator httpServerConnectionCreator,
			ILogger<HttpServerConnectionManager> logger)
		{
			// Checks both the options wrapper and its Value, because only the value is stored.
			if (serverConnectionConfiguration?.Value is null)
			{
				throw new ArgumentNullException(nameof(serverConnectionConfiguration));
			}

			_serverConnectionConfiguration = serverConnectionConfiguration.Value;
			_discoveryDocumentProvider = discoveryDocumentProvider ?? throw new ArgumentNullException(nameof(discoveryDocumentProvider));
			_tokenProviderFactory = tokenProviderFactory ?? throw new ArgumentNullException(nameof(tokenProviderFactory));
			_httpServerConnectionCreator = httpServerConnectionCreator ?? throw new ArgumentNullException(nameof(httpServerConnectionCreator));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		public HttpServerConnection CreateConnection(string database, string userName)
		{
			// Blocks on the async call. GetResult rethrows the original exception rather than an
			// AggregateException.
			var discoveryDocument = _discoveryDocumentProvider.GetDiscoveryDocumentAsync().GetAwaiter().GetResult();
			var tokenEndpoint = discoveryDocument.TokenEndpoint;
			var protocolType = discoveryDocument.ProtocolType;

			var tokenProvider = _tokenProviderFactory.CreateImpersonateTokenProvider(tokenEndpoint, userName, database);
			var authenticator = new BearerTokenAuthenticator(tokenProvider, protocolType);
			// Values are sanitized before they reach the log. The entry is written before the
			// attempt, so a failure shows both entries.
			_logger.Login(database.SanitizeString(), userName.SanitizeString());

			var connection = _httpServerConnectionCreator.Create(_serverConnectionConfiguration, database, authenticator);

			var loginResult = connection.Login();
			// A failed login is logged with its detail and turned into an exception, so a
			// connection is returned only after a successful login.
			if (loginResult.isError())
			{
				_logger.LoginFailed(database.SanitizeString(), userName.SanitizeString(), loginResult.getErrorDetail().SanitizeString());
				throw new InvalidOperationException(loginResult.getErrorString());
			}
			return connection;
		}

		public void CloseConnection(HttpServerConnection httpServerConnection)
		{
			httpServerConnection.Logout();
		}
	}
}
