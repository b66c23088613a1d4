using System;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

#nullable disable

/// <summary>
/// Specifies callback methods which the <see cref="WindowsRemoteHandler"/> invokes to enable developer control over the authentication process.
/// </summary>
internal class WindowsRemoteEvents : RemoteAuthenticationEvents
{
    /// <summary>
    /// Gets or sets the function that is invoked when the RedirectToAuthenticateEndpoint method is invoked.
    /// </summary> 
    internal Func<WindowsRemoteRedirectContext, Task> OnRedirectToAuthenticateEndpoint { get; set; } = context =>
    {
        context.Response.Redirect(context.RedirectUri);
        return Task.CompletedTask;
    };

    /// <summary>
    /// Called when a request to the WindowsAuthenticate method is received.
    /// Support Windows authentication. Extend the handler from only interactive login page to 
    /// authentication process that don't need direct interactive user input.
    /// </summary>
    /// <param name="context">A <see cref="WindowsAuthenticateContext"/> at the event paths.</param>
    internal Func<WindowsAuthenticateContext, Task> OnWindowsAuthenticate { get; set; } = async context =>
    {
        // Asks the host's "Windows" scheme for the current user; no prompt is sent here.
        context.Result = await context.HttpContext.AuthenticateAsync("Windows");
    };

    internal Func<WindowsChallengeContext, Task> OnWindowsChallenge { get; set; } = async context =>
    {
        // Lets the "Windows" scheme send its own negotiate challenge to the browser.
        await context.HttpContext.ChallengeAsync("Windows");
    };

    /// <summary>
    /// Invoked after the provider successfully authenticates a user. This can be used to perform
    /// authorization checks. The <see cref="ResultContext{TOptions}.Result"/> property includes
    /// the <see cref="System.Security.Claims.ClaimsPrincipal"/> established by the authentication middleware.
    /// To reject an authentication attempt, call <see cref="ResultContext{TOptions}.Fail(Exception)"/>.
    /// </summary>
    internal Func<WindowsRemoteCreatingTicketContext, Task> OnCreatingTicket { get; set; } = context =>
    {
        // The handler always builds the principal with a single ClaimsIdentity, so this cast holds
        // for the default pipeline.
        ClaimsIdentity identity = (ClaimsIdentity)context.Principal!.Identity!;
        // Only the Windows name claim is copied, so the issued ticket carries the user's name and
        // nothing else from the Windows identity.
        Claim nameClaim = context.WindowsIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name");
        if (nameClaim == null)
        {
            // A Windows identity without a name claim aborts ticket creation instead of issuing a
            // nameless ticket.
            throw new InvalidOperationException(@$"Cannot find '{@"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name"}' claim.");
        }
        identity.AddClaim(nameClaim);
        return Task.CompletedTask;
    };

    /// <summary>
    /// Each virtual wrapper forwards to its replaceable delegate, so behaviour can be changed by
    /// assigning the delegate or overriding.
    /// </summary>
    internal virtual Task RedirectToAuthenticateEndpoint(WindowsRemoteRedirectContext context) => OnRedirectToAuthenticateEndpoint(context);
    internal virtual Task WindowsAuthenticate(WindowsAuthenticateContext context) => OnWindowsAuthenticate(context);
    internal virtual Task WindowsChallenge(WindowsChallengeContext context) => OnWindowsChallenge(context);
    internal virtual Task CreatingTicket(WindowsRemoteCreatingTicketContext context) => OnCreatingTicket(context);
}
