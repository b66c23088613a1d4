/*
 * Action record pairing a session id string with authentication info.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;
using Aras.Server.Core.Authentication;

public sealed record NewActiveUser(
  string ArasSessionId,
  BaseAuthenticateInfo AuthInfo) : IAction;
