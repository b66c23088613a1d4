using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.IOM.ServerExtensions
{
	internal class HttpServerConnectionCreator : IHttpServerConnectionCreator
	{
		public HttpServerConnection Create(ServerConnectionConfiguration serverConnectionConfiguration, string database, IAuthenticator authenticator)
		{
			// Culture is null and times are UTC. Sessions that fail with a session error log in
			// again automatically.
			return new HttpServerConnection(
					serverConnectionConfiguration.InnovatorServerUrl,
					database,
					authenticator,
					null,
					"UTC")
			{
				AutoReloginOnSessionError = true,
			};
		}
	}
}
