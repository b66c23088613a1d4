using System.Linq;
using Aras.OAuth.Model;
using Microsoft.AspNetCore.Http;

namespace Aras.Telemetry.License;

/// <summary>
/// Decides per HTTP request whether telemetry is licensed and caches the answer in
/// HttpContext.Items, so later logs and spans of the same request skip the header and cache
/// lookups.
/// </summary>
internal class TelemetryLicenseChecker : ITelemetryLicenseChecker
{
    private const string HttpContextTelemetryLicenseKey = "TelemetryLicensed";
    private static readonly object LicenseEnabled = new();
    private static readonly object LicenseDisabled = new();
    private readonly IHttpContextAccessor? _httpContextAccessor;
    private readonly ITelemetryLicenseCache _telemetryLicenseCache;

    public TelemetryLicenseChecker(IHttpContextAccessor? httpContextAccessor,
                                   ITelemetryLicenseCache telemetryLicenseCache)
    {
        _httpContextAccessor = httpContextAccessor;
        _telemetryLicenseCache = telemetryLicenseCache;
    }

    public bool IsTelemetryLicensed()
    {
        var httpContext = _httpContextAccessor?.HttpContext;
        // Outside a request (background work, startup) telemetry is always treated as licensed.
        if (httpContext is null)
        {
            return true;
        }

        if (httpContext.Items.TryGetValue(HttpContextTelemetryLicenseKey, out var licensedState))
        {
            // Reference comparison against the sentinel objects; any other stored value counts as
            // unlicensed.
            return licensedState == LicenseEnabled;
        }

        // The standard authorization header is preferred; the custom one is read only when it is
        // absent.
        var authorizationHeader = httpContext.Request.Headers[ProtocolInfo.Standard.AuthorizationHeader].FirstOrDefault() ??
                                  httpContext.Request.Headers[ProtocolInfo.Custom.AuthorizationHeader].FirstOrDefault();

        if (authorizationHeader is null)
        {
            //NOTE: The endpoints used by load balancer probe health checks are anonymous, so there is not any token.
            //They should be tracked, and for that we fallback to licensed.
            httpContext.Items.Add(HttpContextTelemetryLicenseKey, LicenseEnabled);
            return true;
        }

        var findResult = _telemetryLicenseCache.TryGetTelemetryLicensedByToken(authorizationHeader, out var licensed);
        //NOTE: if we do not have any information about the token, we fallback to licensed.
        var needTrack = !findResult || licensed;
        httpContext.Items.Add(HttpContextTelemetryLicenseKey, needTrack ? LicenseEnabled : LicenseDisabled);
        return needTrack;
    }
}
