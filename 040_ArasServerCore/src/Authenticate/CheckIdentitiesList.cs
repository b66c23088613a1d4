/*
 * Action record carrying one BaseAuthenticateInfo, compared by reference because that class is not
 * a record.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;
using Aras.Server.Core.Authentication;

public sealed record CheckIdentitiesList(BaseAuthenticateInfo AuthenticateInfo) : IAction;
