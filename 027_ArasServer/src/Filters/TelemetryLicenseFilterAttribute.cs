/*
 * An action filter that records, per authorization token and per database, whether the telemetry
 * feature license was consumed. It does nothing when no ITelemetryLicenseCache is registered or
 * the request has no token. The license is consumed at most once per cached database, and both
 * success and failure are cached. Each token entry is stored with the token's expiration time.
 */
namespace Aras.Server.Filters;

using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Server.Core;
using Aras.Server.Licensing;
using Aras.Telemetry.License;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Security.Claims;

internal sealed class TelemetryLicenseFilterAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (context != null)
        {
            CheckTelemetryLicense(context);
        }

        base.OnActionExecuting(context);
    }

    private static void CheckTelemetryLicense(ActionExecutingContext context)
    {
        var services = context.HttpContext.RequestServices;

        // GetService is used rather than GetRequiredService, so a missing cache service turns the
        // whole check off instead of throwing.
        var telemetryLicenseCache = services.GetService<ITelemetryLicenseCache>();
        if (telemetryLicenseCache == null)
        {
            return;
        }

        string authorizationToken =
            context.HttpContext.Request.Headers.Get(ProtocolInfo.Standard.AuthorizationHeader)
            ?? context.HttpContext.Request.Headers.Get(ProtocolInfo.Custom.AuthorizationHeader);

        // A token already in the cache skips all further work, whether its licensed value is true
        // or false.
        if (authorizationToken != null &&
            telemetryLicenseCache.TryGetTelemetryLicensedByToken(authorizationToken, out _) == false)
        {
            var identityId = services.GetRequiredService<IDatabase>().Id;

            // The database cache holds the result of the earlier attempt. On a cache hit,
            // licenseConsumed comes from the out parameter and no license is consumed again.
            if (telemetryLicenseCache.TryGetTelemetryLicensedByDatabase(identityId, out bool licenseConsumed) == false)
            {
                licenseConsumed = ConsumeLicense(services);

                // A false result is cached too, so a failed consumption is not retried for this
                // database while the entry stays.
                telemetryLicenseCache.SetTelemetryLicensedByDatabase(identityId, licenseConsumed);
            }

            // The token entry is tied to the token's own expiry, so it lasts no longer than the
            // token.
            DateTimeOffset tokenExpirationTime = GetTokenExpirationTime(context.HttpContext);
            telemetryLicenseCache.SetTelemetryLicensedByToken(authorizationToken, tokenExpirationTime, licenseConsumed);
        }
    }

    private static DateTimeOffset GetTokenExpirationTime(HttpContext httpContext)
    {
        var claimsIdentity = httpContext.Get<ClaimsIdentity>("aras:oauth:BearerIdentity");
        // The exp claim is read as whole seconds since the Unix epoch and converted to a UTC
        // DateTimeOffset. First throws when the claim is missing, and int.Parse throws when the
        // value is not an integer.
        string expTime = claimsIdentity.Claims.First(claim => claim.Type == "exp").Value;

        int unixTimeSeconds = int.Parse(expTime);

        var expirationTime = DateTimeOffset.FromUnixTimeSeconds(unixTimeSeconds);

        return expirationTime;
    }

    private static bool ConsumeLicense(IServiceProvider services)
    {
        var logger = services.GetService<ILogger<TelemetryLicenseFilterAttribute>>();
        var licenseManager = services.GetRequiredService<ILicenseManager>();

        const string telemetryFeatureName = "Aras.Telemetry";

        // Never throws. The four feature-licensing exceptions are logged as warnings, any other
        // exception is logged as an error, and both return false.
        try
        {
            licenseManager.ConsumeLicense(telemetryFeatureName);

            logger.LogDebug($"{telemetryFeatureName} is activated.");

            return true;
        }
        catch (InnovatorServerException exception)
            when (exception is FeatureNotFoundException
            || exception is FeatureLicenseValidationException
            || exception is FeatureLicenseVerificationException
            || exception is FeatureHasNoLicensesException)
        {
            logger.LogWarning(exception, $"{telemetryFeatureName} is not activated.");

            return false;
        }
        catch (Exception exception)
        {
            logger.LogError(exception, $"Error occurred during {telemetryFeatureName} license check.");

            return false;
        }
    }
}
