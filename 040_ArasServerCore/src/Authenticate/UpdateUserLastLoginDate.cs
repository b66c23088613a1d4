/*
 * Action record wrapping a PerformAuthenticationOptions instance, which it compares by reference.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;

public sealed record UpdateUserLastLoginDate(
  PerformAuthenticationOptions Options) : IAction;
