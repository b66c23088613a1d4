/*
 * Contract for opening an HTTP server connection for a database and user, and for closing one.
 */
namespace Aras.IOM.ServerExtensions
{
    internal interface IHttpServerConnectionManager
    {
        HttpServerConnection CreateConnection(string database, string userName);
        void CloseConnection(HttpServerConnection httpServerConnection);
    }
}
