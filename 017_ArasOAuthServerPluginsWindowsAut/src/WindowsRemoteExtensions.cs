using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using System.Runtime.Versioning;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

#nullable disable

/// <summary>
/// Extension methods to add <see cref="WindowsRemoteHandler"/> to an <see cref="AuthenticationBuilder"/>.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class WindowsRemoteExtensions
{
    /// <summary>
    /// Adds <see cref="WindowsRemoteHandler"/> to the specified
    /// <see cref="AuthenticationBuilder"/>, which enables Windows authentication capabilities.
    /// </summary>
    /// <param name="builder">The <see cref="AuthenticationBuilder"/> to add
    /// <see cref="WindowsRemoteHandler"/> to.</param>
    /// <param name="authenticationScheme">The authentication scheme.</param>
    /// <param name="displayName">The display name for the authentication handler.</param>
    /// <param name="configureOptions">A delegate to configure <see cref="WindowsRemoteOptions"/>.</param>
    /// <returns>A reference to <paramref name="builder"/> after the operation has completed.</returns>
    internal static AuthenticationBuilder AddWindowsRemote(this AuthenticationBuilder builder,
        string authenticationScheme,
        string displayName,
        Action<WindowsRemoteOptions> configureOptions)
    {
        // TryAddEnumerable adds the post-configure step once even when several Windows schemes are
        // registered, so each named options instance gets the defaults filled in.
        builder.Services.TryAddEnumerable(
            ServiceDescriptor.Singleton<IPostConfigureOptions<WindowsRemoteOptions>, WindowsRemotePostConfigureOptions>());
        // A remote scheme handles requests on its callback path itself, which here becomes the
        // authentication path.
        return builder.AddRemoteScheme<WindowsRemoteOptions, WindowsRemoteHandler>(authenticationScheme, displayName, configureOptions);
    }
}
