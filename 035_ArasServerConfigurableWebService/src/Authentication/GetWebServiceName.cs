/*
 * Wraps the current HTTP context in an immutable record that IAction<string> types as an action
 * with a string result.
 */
using System.Text.Encodings.Web;
using Aras.Mediator;
using Aras.Server.Core;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Aras.Server.ConfigurableWebServices.Authentication;

internal sealed record GetWebServiceName(HttpContext HttpContext) : IAction<string>;
