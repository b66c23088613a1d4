using System;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System.Runtime.Versioning;
using System.Text.Encodings.Web;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

#nullable disable

/// <summary>
/// An <see cref="AuthenticationHandler{TOptions}"/> that can perform Windows authentication.
/// </summary>
[SupportedOSPlatform("windows")]
internal class WindowsRemoteHandler : RemoteAuthenticationHandler<WindowsRemoteOptions>
{
    /// <summary>
    /// Initializes a new instance of <see cref="WindowsRemoteHandler"/>.
    /// </summary>
    /// <inheritdoc />
    public WindowsRemoteHandler(IOptionsMonitor<WindowsRemoteOptions> options, ILoggerFactory loggerFactory, UrlEncoder encoder, ISystemClock clock)
        : base(options, loggerFactory, encoder, clock)
    { }

    /// <summary>
    /// A fresh events object is used only when no event type or instance is configured.
    /// </summary>
    protected override Task<object> CreateEventsAsync() => Task.FromResult<object>(new WindowsRemoteEvents());

    /// <summary>
    /// The handler calls methods on the events which give the application control at certain points where processing is occurring. 
    /// </summary> 
    private new WindowsRemoteEvents Events => (WindowsRemoteEvents)base.Events;

    private string AuthenticationEndpoint =>
        Request.Scheme + "://" + Request.Host + Request.PathBase + Options.AuthenticationPath;

    /// <summary>
    /// Redirect to authentication even Windows service doesn't need redirect. 
    /// </summary>
    /// <param name="properties"></param>
    /// <returns></returns>
    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        // Without a return address the user comes back to the page that triggered the challenge.
        if (string.IsNullOrEmpty(properties.RedirectUri))
        {
            properties.RedirectUri = CurrentUri;
        }

        // The correlation cookie must be set before protecting the properties so the state carries
        // the matching id.
        GenerateCorrelationId(properties);
        string state = Options.StateDataFormat.Protect(properties);
        // The protected state travels in the query because Windows authentication cannot carry it
        // through a third-party redirect.
        string redirectUri = QueryHelpers.AddQueryString(AuthenticationEndpoint, "state", state);
        WindowsRemoteRedirectContext context = new WindowsRemoteRedirectContext(Context, Scheme, Options, properties, redirectUri);
        return Events.RedirectToAuthenticateEndpoint(context);
    }

    /// <summary>
    /// Invoked to authenticate Windows user via Windows authentication.
    /// </summary>
    /// <returns></returns>
    protected override async Task<HandleRequestResult> HandleRemoteAuthenticateAsync()
    {
        var authenticateContext = new WindowsAuthenticateContext(Context, Scheme, Options);
        await Events.WindowsAuthenticate(authenticateContext);

        // The first visit has no Windows user yet; the challenge makes the browser negotiate and
        // repeat the same request.
        if (!(authenticateContext.Result?.Ticket?.Principal?.Identity is WindowsIdentity windowsIdentity &&
            windowsIdentity.IsAuthenticated))
        {
            // The user is not yet authenticated with Windows: challenge the Windows scheme.
            var challengeContext = new WindowsChallengeContext(Context, Scheme, Options);
            await Events.WindowsChallenge(challengeContext);
            // Handle stops the pipeline so the challenge response is sent unchanged.
            return HandleRequestResult.Handle();
        }

        // Extra check for Windows sign-in for an extra layer of security
        StringValues state = Request.Query["state"];
        // Unprotect returns null for a missing, altered or foreign state value.
        AuthenticationProperties properties = Options.StateDataFormat.Unprotect(state);

        if (properties == null)
        {
            return HandleRequestResult.Fail("The Windows authentication state was missing or invalid.");
        }

        // Anti-CSRF
        if (!ValidateCorrelationId(properties))
        {
            // A state not issued to this browser fails here, blocking cross-site forged sign-ins.
            return HandleRequestResult.Fail("Validation of correlation failed.", properties);
        }

        AuthenticationTicket ticket = await CreateTicketAsync(windowsIdentity, properties);
        return HandleRequestResult.Success(ticket);
    }

    /// <summary>
    /// Invoked to create the authentication ticket for Windows user.
    /// </summary>
    /// <param name="windowsIdentity">Windows user identity</param>
    /// <param name="properties">The <see cref="AuthenticationProperties"/>.</param>
    /// <returns>An authentication ticket.</returns>
    protected virtual async Task<AuthenticationTicket> CreateTicketAsync(WindowsIdentity windowsIdentity, AuthenticationProperties properties)
    {
        // The ticket gets a new identity issued by this handler, not the Windows identity itself.
        var principal = new ClaimsPrincipal(new ClaimsIdentity(ClaimsIssuer));

        WindowsRemoteCreatingTicketContext context = new WindowsRemoteCreatingTicketContext(windowsIdentity, principal, properties, Context, Scheme, Options);
        await Events.CreatingTicket(context);
        // The event may replace Principal or Properties, so the ticket is built from the context
        // afterwards.
        return new AuthenticationTicket(context.Principal, context.Properties, Scheme.Name);
    }
}
