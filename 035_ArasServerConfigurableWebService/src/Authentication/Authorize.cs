/*
 * Mediator action that carries an HttpContext and expects a bool in return.
 */
using Aras.Mediator;
using Microsoft.AspNetCore.Http;

namespace Aras.Server.ConfigurableWebServices.Authentication;

internal sealed record Authorize(HttpContext HttpContext) : IAction<bool>;
