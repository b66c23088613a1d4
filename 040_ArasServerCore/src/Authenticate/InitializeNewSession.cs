/*
 * Action record bundling authentication info with a flag named CreateActiveUserRequired.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;
using Aras.Server.Core.Authentication;

public sealed record InitializeNewSession(
  BaseAuthenticateInfo AuthInfo,
  bool CreateActiveUserRequired) : IAction;
