/*
 * Parameterless action record; every instance compares equal under record value equality.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;

public sealed record ExpirePassword() : IAction;
