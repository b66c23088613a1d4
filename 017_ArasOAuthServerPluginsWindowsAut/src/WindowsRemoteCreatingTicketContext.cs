using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

#nullable disable

/// <summary>
/// A context for <see cref="WindowsRemoteEvents.CreatingTicket(WindowsRemoteCreatingTicketContext)"/>.
/// </summary>
internal class WindowsRemoteCreatingTicketContext : ResultContext<WindowsRemoteOptions>
{
    /// <summary>
    /// Creates a new context object.
    /// </summary>
    /// <param name="identity">User identity claims.</param>
    /// <param name="principal">The <see cref="ClaimsPrincipal"/>.</param>
    /// <param name="properties">The <see cref="AuthenticationProperties"/>.</param>
    /// <param name="context">The HTTP environment.</param>
    /// <param name="scheme">The scheme data.</param>
    /// <param name="options">The handler options.</param>
    internal WindowsRemoteCreatingTicketContext(WindowsIdentity identity,
        ClaimsPrincipal principal,
        AuthenticationProperties properties,
        HttpContext context,
        AuthenticationScheme scheme,
        WindowsRemoteOptions options)
        : base(context, scheme, options)
    {
        // Result is expected to hold this principal; the creating-ticket event adds claims to its
        // first identity.
        Principal = principal;
        WindowsIdentity = identity;
        Properties = properties;
    }

    /// <summary>
    /// Gets the authenticated Windows user identity.
    /// </summary>
    internal WindowsIdentity WindowsIdentity { get; }
}
