using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

#nullable disable

/// <summary>
/// Carries the Windows authenticate outcome from the event back to the handler; a null Result is
/// treated as not authenticated.
/// </summary>
internal class WindowsAuthenticateContext : BaseContext<WindowsRemoteOptions>
{
    /// <summary>
    /// Creates a new context object.
    /// </summary>
    /// <param name="context">The HTTP request context.</param>
    /// <param name="scheme">The scheme data.</param>
    /// <param name="options">The handler options.</param>
    internal WindowsAuthenticateContext(HttpContext context, AuthenticationScheme scheme, WindowsRemoteOptions options)
        : base(context, scheme, options)
    { } 
 
    /// <summary> 
    /// Get or sets the result of the authenticate operation. 
    /// </summary> 
    internal AuthenticateResult Result { get; set; } 
} 
