/*
 * An action filter that consumes an external-authentication feature license the first time a
 * request with a non-local identity provider reaches a database. Success is recorded in a
 * per-database cache so later requests skip the check. A license that expired less than
 * GracePeriod months ago lets the request through and creates notifications for the user's
 * identity. A license that expired longer ago, or any other licensing error, logs the user off and
 * throws. Notifications are deleted once a license is consumed successfully.
 */
namespace Aras.Server.Filters;

using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Licensing;
using Aras.Server.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Security.Claims;
using Constants = Aras.OAuth.TokenValidation.Constants;

internal sealed class ExternalAuthenticationLicenseFilterAttribute : ActionFilterAttribute
{
    internal const string ExternalAuthFeatureName = "Aras.ExternalAuthentication";
    /// <summary>
    /// Measured in months, because it is applied with AddMonths.
    /// </summary>
    internal const int GracePeriod = 1; // 1 month

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (context != null)
        {
            CheckExternalAuthenticationLicense(context);
        }

        base.OnActionExecuting(context);
    }

    private static void CheckExternalAuthenticationLicense(ActionExecutingContext context)
    {
        string authorizationToken =
            context.HttpContext.Request.Headers.Get(ProtocolInfo.Standard.AuthorizationHeader)
            ?? context.HttpContext.Request.Headers.Get(ProtocolInfo.Custom.AuthorizationHeader);

        // Both a token header and a non-local identity provider are needed. Requests that fail
        // either condition are not checked for a license.
        if (authorizationToken != null && IsExternalAuthentication(context.HttpContext))
        {
            var services = context.HttpContext.RequestServices;

            var externalAuthenticationLicenseCache = services.GetRequiredService<IExternalAuthenticationLicenseCache>();

            var databaseId = services.GetRequiredService<IDatabase>().Id;

            // A database already marked as licensed skips the rest, so the license is consumed at
            // most once per cached database.
            if (externalAuthenticationLicenseCache.TryGetExternalAuthLicensedByDatabase(databaseId) == false)
            {
                try
                {
                    // The order matters. The cache is set only after consumption succeeds, so if
                    // consumption throws, the next request tries again.
                    ConsumeLicense(services);

                    externalAuthenticationLicenseCache.SetExternalAuthLicensedByDatabase(databaseId);

                    DeleteNotifications(services);
                }
                catch (InnovatorServerException exception)
                {
                    // Expired licenses get the grace-period handling. Every other
                    // InnovatorServerException logs the user off and is rethrown. Exceptions of
                    // other types propagate without a logoff.
                    if (exception is FeatureLicenseExpiredException licenseExpiredTimeException)
                    {
                        HandleFeatureLicenseExpiredException(services, licenseExpiredTimeException);
                    }
                    else
                    {
                        Logoff(services);
                        throw;
                    }
                }
            }
        }
    }

    private static void HandleFeatureLicenseExpiredException(
        IServiceProvider services,
        FeatureLicenseExpiredException licenseExpiredTimeException)
    {
        var failedDetail = licenseExpiredTimeException.FailedDetails as ExpiredLicenseDetails;
        DateTime expirationDate = failedDetail.ExpirationDate;

        // Example: expiration on the 10th and now the 20th of the same month is inside the grace
        // period. Notifications are created and the request continues, but the cache stays unset,
        // so every request repeats the check. One month after expiration, the user is logged off
        // and the exception is thrown.
        if (IsGracePeriod(expirationDate))
        {
            CreateNotifications(services, expirationDate);
        }
        else
        {
            Logoff(services);
            ThrowFeatureLicenseExpiredException(services, failedDetail);
        }
    }

    /// <summary>
    /// Resolves the logged-on user's identity and removes the expiry notifications for it.
    /// </summary>
    private static void DeleteNotifications(IServiceProvider services)
    {
        var notificationService = services.GetRequiredService<ExternalUserNotificationService>();
        var identityModule = services.GetRequiredService<IIdentityModule>();
        var logonUserInfo = services.GetRequiredService<ILogonUserInfo>();

        string identityId = identityModule.GetIdentityIdByUserId(logonUserInfo.ArasUserId);
        notificationService.DeleteNotifications(identityId);
    }

    /// <summary>
    /// Both comparisons are strict and use UTC. A date that has not passed yet, or one that is
    /// exactly a month old or older, is outside the grace period.
    /// </summary>
    private static bool IsGracePeriod(DateTime expirationDate)
    {
        return expirationDate < DateTime.UtcNow
            && DateTime.UtcNow < expirationDate.AddMonths(GracePeriod);
    }

    /// <summary>
    /// Uses the same identity lookup as DeleteNotifications and passes the expiration date along
    /// with the notifications.
    /// </summary>
    private static void CreateNotifications(IServiceProvider services, DateTime expirationDate)
    {
        var notificationService = services.GetRequiredService<ExternalUserNotificationService>();
        var identityModule = services.GetRequiredService<IIdentityModule>();
        var logonUserInfo = services.GetRequiredService<ILogonUserInfo>();

        string identityId = identityModule.GetIdentityIdByUserId(logonUserInfo.ArasUserId);
        notificationService.CreateNotifications(identityId, expirationDate);
    }

    /// <summary>
    /// Never returns normally. It always throws a new FeatureLicenseExpiredException with a message
    /// looked up by error key, keeping the original failure details.
    /// </summary>
    private static bool ThrowFeatureLicenseExpiredException(IServiceProvider services, IExceptionDetail failedDetail)
    {
        string message = services
            .GetRequiredService<IErrorLookup>()
            .Lookup("af_ExternalAuthenticationRequiresLicense");

        throw FeatureLicenseExpiredException.Create(message, failedDetail);
    }

    private static bool IsExternalAuthentication(HttpContext httpContext)
    {
        var claimsIdentity = httpContext.Get<ClaimsIdentity>("aras:oauth:BearerIdentity");

        // The identity provider is read from whichever of the short or long claim key comes first.
        // First throws when neither claim is present.
        string identityProvider = claimsIdentity.Claims.First(
                claim => claim.Type == Constants.JwtClaimTypes.IdentityProviderShortKey
                    || claim.Type == Constants.JwtClaimTypes.IdentityProviderLongKey)
            .Value;

        // "local" is matched case-insensitively. Any other provider value counts as external
        // authentication.
        bool isLocal = string.Equals("local", identityProvider, StringComparison.OrdinalIgnoreCase);

        return isLocal == false;
    }

    private static void ConsumeLicense(IServiceProvider services)
    {
        var logger = services.GetRequiredService<ILogger<ExternalAuthenticationLicenseFilterAttribute>>();
        var licenseManager = services.GetRequiredService<ILicenseManager>();

        licenseManager.ConsumeLicense(ExternalAuthFeatureName);
        logger.LogDebug("{Feature} is activated.", ExternalAuthFeatureName);
    }

    /// <summary>
    /// Logs the current session off through ILogoffModule before the filter throws.
    /// </summary>
    private static void Logoff(IServiceProvider services)
    {
        var logoffModule = services.GetRequiredService<ILogoffModule>();
        logoffModule.Logoff();
    }
}
