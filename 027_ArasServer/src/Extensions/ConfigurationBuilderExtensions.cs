/*
 * Registers an XML app-settings configuration source for the given path on the builder. The source
 * is marked optional and is not reloaded when the file changes. The same builder is returned so
 * that calls can be chained.
 */
namespace Aras.Server.Extensions;

using Aras.Server.Configuration;
using Microsoft.Extensions.Configuration;

internal static class ConfigurationBuilderExtensions
{
    internal static IConfigurationBuilder AddXmlAppSettingsSection(
        this IConfigurationBuilder configurationBuilder,
        string configPath)
    {
        // The source is set up with a fixed optional, no-reload policy, so callers supply only the
        // path.
        var configurationSource = new XmlAppSettingsSectionSource
        {
            Path = configPath,
            Optional = true,
            ReloadOnChange = false
        };

        configurationBuilder.Add(configurationSource);

        return configurationBuilder;
    }
}
