using System;
using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Provides extension methods for reading <see cref="IConfiguration"/> settings used by Aras identity components.
/// </summary>
public static class ConfigurationExtensions
{
    /// <summary>
    /// Gets the authentication scheme used when persisting Aras identities from trusted external identity providers.
    /// </summary>
    /// <param name="configuration">The application configuration.</param>
    /// <returns>The configured temporary cookie scheme; otherwise <c>null</c> when not configured.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is <c>null</c>.</exception>
    [CLSCompliant(false)]
    public static string GetSignInScheme(this IConfiguration configuration)
    {
        // Extension methods can be called on a null receiver, so this check throws
        // ArgumentNullException instead of a NullReferenceException from the indexer.
        if (configuration is null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        // Sign-in reads the external cookie name key, not the key sign-out reads. The indexer
        // returns null when the key is absent.
        return configuration[Constants.ConfigurationKeys.ExternalCookieNameKey];
    }

    /// <summary>
    /// Gets the authentication scheme used when explicitly signing users out of the Aras OAuth identity lifecycle.
    /// </summary>
    /// <param name="configuration">The application configuration.</param>
    /// <returns>The configured Aras identity cookie scheme; otherwise <c>null</c> when not configured.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is <c>null</c>.</exception>
    [CLSCompliant(false)]
    public static string GetSignOutScheme(this IConfiguration configuration)
    {
        // Same null guard as GetSignInScheme.
        if (configuration is null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        // Reads the main cookie name key. It returns null when unset, so callers must handle a
        // missing scheme.
        return configuration[Constants.ConfigurationKeys.CookieNameKey];
    }

    /// <summary>
    /// Gets the plugin-specific configuration for the supplied plugin assembly.
    /// </summary>
    /// <param name="configuration">The shared application configuration.</param>
    /// <param name="pluginAssembly">The plugin assembly requesting plugin-specific settings.</param>
    /// <returns>The plugin configuration for <paramref name="pluginAssembly"/>.</returns>
    [CLSCompliant(false)]
    public static IConfiguration GetPluginConfiguration(this IConfiguration configuration, Assembly pluginAssembly)
        => global::Aras.Plugins.Infrastructure.ConfigurationExtensions.GetPluginConfiguration(configuration, pluginAssembly);
}
