using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Aras.Plugins.Infrastructure
{
  /// <summary>
  ///   Extension to a root IConfiguration
  /// </summary>
  public static class ConfigurationExtensions
  {
    ///<summary>
    /// Extract from a root IConfiguration a plugin IConfiguration as named in the PluginAssembly argument
    ///</summary> 
    ///<param name="configuration">
    /// The root configuration the plugin configuration is extracted from
    ///</param> 
    ///<param name="pluginAssembly">
    /// The identity of the plugin
    ///</param> 
    [CLSCompliant(false)]
    public static IConfiguration GetPluginConfiguration(this IConfiguration configuration, Assembly pluginAssembly)
    {
      // Both arguments are required; a null one throws before any lookup.
      if (configuration is null)
      {
        throw new ArgumentNullException(nameof(configuration));
      }

      if (pluginAssembly is null)
      {
        throw new ArgumentNullException(nameof(pluginAssembly));
      }

      string pluginName = pluginAssembly.GetName().Name;

      var matchingPluginConfigurations = new List<IConfigurationSection>();
      // Scans two levels: each top-level section, then its children as plugin entries, matching
      // only those with Enabled true and Name equal to the assembly's simple name.
      foreach (var pluginModuleSection in configuration.GetChildren())
      {
        matchingPluginConfigurations.AddRange(pluginModuleSection.GetChildren()
          .Where(plugin => plugin.GetValue<bool>("Enabled") && plugin.GetValue<string>("Name") == pluginName));
      }

      if (matchingPluginConfigurations.Count == 0)
      {
        // No match yields an empty configuration, so bound options keep their defaults instead of
        // failing.
        return new ConfigurationBuilder().AddInMemoryCollection().Build();
      }

      // Only the first match is used; any later matching entries are ignored.
      return matchingPluginConfigurations[0].GetSection("Options");//One Virtual Directory should host a single instance of a plugin
    }
  }
}
