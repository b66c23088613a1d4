/*
 * Requests an IServerConnection for the given login name, database and Innovator server URL.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Jobs.BackgroundService.ServerConnectionFactory;

internal sealed record CreateServerConnection(string LoginName, string Database, string InnovatorUrl)
    : IAction<IServerConnection>;
