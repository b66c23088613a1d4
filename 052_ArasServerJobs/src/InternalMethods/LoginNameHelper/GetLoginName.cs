/*
 * Declares a request record that carries a user id and expects a string reply.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.LoginNameHelper
{
    internal sealed record GetLoginName(string UserId) : IAction<string>;
}
