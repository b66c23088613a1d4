/*
 * Mediator action wrapping a GetAuthenticateInfoSourceResult; its handler produces a
 * GetAuthenticateInfo.Action value.
 */
using Aras.Mediator;
using Aras.Server.Core.Authentication;

namespace Aras.Server.ConfigurableWebServices.Authentication;

internal sealed record GetAuthenticateInfoAction(
    GetAuthenticateInfoSourceResult Source) : IAction<GetAuthenticateInfo.Action>;
