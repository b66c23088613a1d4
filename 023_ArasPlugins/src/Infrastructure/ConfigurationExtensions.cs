using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace Aras.Plugins.Infrastructure
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Provides plugin-specific configuration section from the application configuration.
        /// </summary>
        /// <param name="configuration">The global configuration instance.</param>
        /// <param name="pluginAssembly">The assembly associated with the plugin requesting its configuration.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when either <paramref name="configuration"/> or <paramref name="pluginAssembly"/> is null.
        /// </exception>
        [CLSCompliant(false)]
        public static IConfiguration GetPluginConfiguration(this IConfiguration configuration, Assembly pluginAssembly)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (pluginAssembly == null)
            {
                throw new ArgumentNullException(nameof(pluginAssembly));
            }

            // The assembly's simple name is what a plugin entry's "Name" value must equal to be
            // picked up.
            var pluginName = pluginAssembly.GetName().Name;

            // Scans two levels deep: each top-level section holds plugin entries, and only entries
            // with Enabled=true and a matching Name count.
            var result = new List<IConfigurationSection>(
                from configurationSection in configuration.GetChildren()
                from plugin in configurationSection.GetChildren()
                where plugin.GetValue<bool>("Enabled") && plugin.GetValue<string>("Name") == pluginName
                select plugin);

            // With no match an empty configuration is returned rather than null, so binding leaves
            // every option at its default; with several matches the first one wins.
            return result.Count == 0
                ? new ConfigurationBuilder().AddInMemoryCollection().Build()
                : result[0].GetSection("Options");
        }
    }
}
