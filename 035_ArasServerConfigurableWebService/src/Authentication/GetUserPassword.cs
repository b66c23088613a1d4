using Aras.Mediator;

namespace Aras.Server.ConfigurableWebServices.Authentication;

/// <summary>
/// Password lookup of the user an API key resolved to.
/// </summary>
internal sealed record GetUserPassword(string UserName) : IAction<string>;
