/*
 * Mediator action pairing an API key with a web service name, answered with a string.
 */
using Aras.Mediator;

namespace Aras.Server.ConfigurableWebServices.Authentication;

internal sealed record GetUsernameByApiKey(string ApiKey, string WebServiceName) : IAction<string>;
