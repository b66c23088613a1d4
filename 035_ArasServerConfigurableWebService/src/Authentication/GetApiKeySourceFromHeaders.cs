/*
 * Mediator action carrying request headers; its handler returns a string result.
 */
using Aras.Mediator;
using Microsoft.AspNetCore.Http;

namespace Aras.Server.ConfigurableWebServices.Authentication;

internal sealed record GetApiKeySourceFromHeaders(IHeaderDictionary Headers) : IAction<string>;
