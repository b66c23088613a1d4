/*
 * Builds an HTTP connection to the server at InnovatorServerUrl for a given database and logs it
 * in, acting as the configured AuthenticationAdmin user. A token generator is set up from the
 * server's own client registry entry, that entry's access-token lifetime and the certificate in
 * the client configuration, and the connection uses it for credentials. The protocol type reported
 * by the protocol info provider selects OAuth or Standard mode. Each call creates and logs in a
 * new connection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Aras.IOM;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.IOM.ServerExtensions.ServerConnection;
using Aras.OAuth.Configuration;
using Aras.OAuth.Server.Infrastructure;

namespace Aras.OAuth.Server
{
    internal class HttpServerConnectionProvider : IServerConnectionProvider
    {
        private readonly AppConfiguration _appConfiguration;
        private readonly ServerConfiguration _serverConfiguration;
        private readonly ClientConfiguration _clientConfiguration;
        private readonly IProtocolInfoProvider _protocolInfoProvider;

        public HttpServerConnectionProvider(AppConfiguration appConfiguration, ServerConfiguration serverConfiguration, ClientConfiguration clientConfiguration, IProtocolInfoProvider protocolInfoProvider)
        {
            _appConfiguration = appConfiguration ?? throw new ArgumentNullException(nameof(appConfiguration));
            _serverConfiguration = serverConfiguration ?? throw new ArgumentNullException(nameof(serverConfiguration));
            _clientConfiguration = clientConfiguration ?? throw new ArgumentNullException(nameof(clientConfiguration));
            _protocolInfoProvider = protocolInfoProvider ?? throw new ArgumentNullException(nameof(protocolInfoProvider));
        }

        public async Task<IServerConnection> GetServerConnectionAsync(string database)
        {
            // Only null is rejected here; an empty name passes through into the token options.
            if (database is null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            // First throws InvalidOperationException when no registry entry has an Id equal to
            // ServerId, so the configuration must list the server itself as a client.
            var clientRegistry =
                _serverConfiguration.ClientRegistries.First(registry => registry.Id == _serverConfiguration.ServerId);

            // ClientId always equals ServerId, because the registry was selected by that id, and
            // the scope is fixed. The cast requires the client secret to be a CertificateSecret;
            // any other secret type throws InvalidCastException.
            var innovatorTokenGeneratorOptions = new ImpersonateTokenGeneratorOptions
            {
                ServerId = _serverConfiguration.ServerId,
                ClientId = clientRegistry.Id,
                Scope = "Innovator",
                AccessTokenLifetime = clientRegistry.TokenLifetime.AccessTokenLifetime,
                UserName = _appConfiguration.AuthenticationAdmin,
                Database = database,
                Certificate = ((CertificateSecret)_clientConfiguration.Secret).Certificate
            };
            var tokenProvider = new ImpersonateTokenGenerator(innovatorTokenGeneratorOptions);

            // Any protocol type other than OAuth maps to Standard.
            var authType = _protocolInfoProvider.GetProtocolInfo().ProtocolType == Model.ProtocolType.OAuth
                ? IOM.OAuth.ProtocolType.OAuth
                : IOM.OAuth.ProtocolType.Standard;

            var serverConnection = new InternalHttpServerConnection(
                _appConfiguration.InnovatorServerUrl.AbsoluteUri,
                tokenProvider,
                authType,
                null,
                null)
            {
                AutoReloginOnSessionError = true
            };

            // Login is a blocking call made before returning, so the returned task is already
            // complete, and a login failure propagates to the caller as an exception.
            serverConnection.Login();

            return await Task.FromResult(serverConnection);
        }
    }
}
