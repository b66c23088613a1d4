/*
 * Finds a plugin's settings by scanning the children of every top-level configuration section for
 * entries whose Name equals the assembly's simple name and whose Enabled flag is true, then
 * returns the Options section of the first such entry. Example: Plugins:0:Name set to that name
 * with Plugins:0:Enabled true selects Plugins:0:Options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace Aras.Plugins.Infrastructure
{
    public static class ConfigurationExtensions
    {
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

            string pluginName = pluginAssembly.GetName().Name;
            var pluginConfigurations = new List<IConfigurationSection>();

            foreach (IConfigurationSection section in configuration.GetChildren())
            {
                // A missing Enabled value reads as false, so an entry must turn itself on
                // explicitly.
                pluginConfigurations.AddRange(section.GetChildren().Where(plugin => plugin.GetValue<bool>("Enabled") && plugin.GetValue<string>("Name") == pluginName));
            }

            if (pluginConfigurations.Count == 0)
            {
                // An empty configuration rather than null lets callers bind it and keep their
                // defaults.
                return new ConfigurationBuilder().AddInMemoryCollection().Build();
            }

            return pluginConfigurations[0].GetSection("Options");
        }
    }
}
