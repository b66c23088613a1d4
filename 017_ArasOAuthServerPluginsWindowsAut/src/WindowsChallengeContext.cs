using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

/// <summary>
/// A context for <see cref="WindowsRemoteEvents.OnWindowsChallenge"/>.
/// </summary>
internal class WindowsChallengeContext : BaseContext<WindowsRemoteOptions>
{
    /// <summary>
    /// Creates a new context object.
    /// </summary>
    /// <param name="context">The HTTP request context.</param>
    /// <param name="scheme">The scheme data.</param>
    /// <param name="options">The handler options.</param>
    internal WindowsChallengeContext(HttpContext context, AuthenticationScheme scheme, WindowsRemoteOptions options)
        : base(context, scheme, options)
    { }
}
