/*
 * Registers an XML appSettings file as a configuration source. The source is optional, so a
 * missing file adds no keys instead of failing, and it is read once without watching for changes.
 */
using Microsoft.Extensions.Configuration;

namespace Aras.Vault.Server
{
    internal static class ConfigurationExtensions
    {
        public static IConfigurationBuilder AddXmlAppSettingsSection(
            this IConfigurationBuilder configuration, string path)
        {
            var source = new XmlAppSettingsSectionSource
            {
                Path = path,
                Optional = true,
                ReloadOnChange = false
            };

            configuration.Add(source);

            return configuration;
        }
    }
}
