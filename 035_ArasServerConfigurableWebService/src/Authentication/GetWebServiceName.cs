using System.Text.Encodings.Web;
using Aras.AccessControl.Cache;
using Aras.Mediator;
using Aras.OAuth.Extensions;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal.App;
using Aras.Server.Core.Abstractions.Internal.UserIdentity;
using Aras.Server.Security.Identification;
using Aras.TokenValidation;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Aras.Server.ConfigurableWebServices.Authentication;

/// <summary>
/// Mediator action with a string result, carrying the request; record equality compares the
/// HttpContext by reference, so two requests never match.
/// </summary>
internal sealed record GetWebServiceName(HttpContext HttpContext) : IAction<string>;
