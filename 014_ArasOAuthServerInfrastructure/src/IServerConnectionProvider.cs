using System.Threading.Tasks;
using Aras.IOM;

namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Creates IOM connections for interacting with Innovator.
/// </summary>
public interface IServerConnectionProvider
{
    /// <summary>
    /// Gets an IOM connection for the specified database.
    /// </summary>
    /// <param name="database">The name of the database to connect to.</param>
    Task<IServerConnection> GetServerConnectionAsync(string database);
}
