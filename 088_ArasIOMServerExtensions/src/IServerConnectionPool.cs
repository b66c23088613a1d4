/*
 * Contract for getting a server connection by connection id, database and user name.
 */
namespace Aras.IOM.ServerExtensions
{
    internal interface IServerConnectionPool
    {
        IServerConnection GetServerConnection(string connectionId, string database, string userName);
    }
}
