/*
 * Mediator action carrying an API key; its handler returns a string.
 */
using Aras.Mediator;

namespace Aras.Server.ConfigurableWebServices.Authentication;

internal sealed record GetScopeByApiKey(string ApiKey) : IAction<string>;
