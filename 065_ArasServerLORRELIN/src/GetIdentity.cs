/*
 * Record message that carries two strings, IdentityId and RoleName, and implements IAction<Item>.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetIdentity(string IdentityId, string RoleName) : IAction<Item>;
