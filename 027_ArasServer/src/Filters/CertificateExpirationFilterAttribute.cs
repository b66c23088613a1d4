/*
 * An action filter that checks the signing certificate's lifetime before an action runs, but only
 * for requests that carry an authorization header. It resolves ICertificateLifetime to get a
 * status. When the status is not null, it passes it to ICertificateLifetimeStatusChanged. The
 * check always runs before the base implementation.
 */
namespace Aras.Server.Filters;

using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Server.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

internal sealed class CertificateExpirationFilterAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        CheckSigningCertificateExpiration(context);
        // The certificate check finishes first, so any exception from the status handler stops the
        // action from running.
        base.OnActionExecuting(context);
    }

    private static void CheckSigningCertificateExpiration(ActionExecutingContext context)
    {
        // Both conditions must hold. A request with no token skips validation entirely. A null
        // status means there is nothing to report, so the handler is not called.
        if (RequestHasAuthorizationToken(context)
            && ValidateCertificateLifetime(context) is var certificateLifetimeStatus and not null)
        {
            HandleSigningCertificateExpiration(context, certificateLifetimeStatus.Value);
        }
    }

    private static CertificateLifetimeStatus? ValidateCertificateLifetime(ActionContext context)
    {
        var certificateLifetime = context.HttpContext.RequestServices.GetRequiredService<ICertificateLifetime>();
        var certificateLifetimeStatus = certificateLifetime.Validate();

        return certificateLifetimeStatus;
    }

    private static void HandleSigningCertificateExpiration(
        ActionContext context,
        CertificateLifetimeStatus certificateLifetimeStatus)
    {
        var certificateLifetimeStatusChanged =
            context.HttpContext.RequestServices.GetRequiredService<ICertificateLifetimeStatusChanged>();

        certificateLifetimeStatusChanged.Handle(certificateLifetimeStatus);
    }

    private static bool RequestHasAuthorizationToken(ActionExecutingContext context)
    {
        // The standard authorization header is read first, and the custom header is only a
        // fallback. Either one being present counts as having a token.
        string authorizationToken =
            context.HttpContext.Request.Headers.Get(ProtocolInfo.Standard.AuthorizationHeader)
            ?? context.HttpContext.Request.Headers.Get(ProtocolInfo.Custom.AuthorizationHeader);

        return authorizationToken != null;
    }
}
