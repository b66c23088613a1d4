using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

#nullable disable

/// <summary>
/// A context for <see cref="WindowsRemoteEvents.RedirectToAuthenticateEndpoint(WindowsRemoteRedirectContext)"/>.
/// </summary>
internal class WindowsRemoteRedirectContext : RedirectContext<WindowsRemoteOptions>
{
    /// <summary>
    /// Creates a new context object.
    /// </summary>
    /// <param name="context">The HTTP request context.</param>
    /// <param name="scheme">The scheme data.</param>
    /// <param name="options">The handler options.</param>
    /// <param name="properties">The <see cref="AuthenticationProperties"/>.</param>
    /// <param name="redirectUri">The initial redirect URI.</param>
    internal WindowsRemoteRedirectContext(HttpContext context,
        AuthenticationScheme scheme,
        WindowsRemoteOptions options,
        AuthenticationProperties properties,
        string redirectUri)
        : base(context, scheme, options, properties, redirectUri)
    { }
}
