/*
 * Contract for building an HTTP server connection from a configuration, a database name and an
 * authenticator.
 */
namespace Aras.IOM.ServerExtensions
{
    internal interface IHttpServerConnectionCreator
    {
        HttpServerConnection Create(ServerConnectionConfiguration serverConnectionConfiguration,
            string database,
            Authentication.IAuthenticator authenticator
        );
    }
}
