/*
 * Action record carrying only a session id string, so equality compares that string.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;

public sealed record SetLastActivityTime(string ArasSessionId) : IAction;
