/*
 * Reads a JSON file of plugin entries, adds its values to the app configuration and registers each
 * enabled plugin name as a hosting startup assembly. Each top-level section is a group whose
 * children bind to a name and an enabled flag. Duplicate enabled names throw before the startup
 * assembly setting is changed. The file's values reach the app configuration only when the host
 * runs its configuration callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Aras.Plugins.Configuration
{
	internal class PluginInfo
	{
		public string Name { get; set; }
		public bool Enabled { get; set; }
	}

	internal static class WebHostBuilderExtensions
	{
		internal static IWebHostBuilder UsePluginsConfiguration(
			this IWebHostBuilder hostBuilder,
			string pluginsConfigPath,
			bool reloadOnChange = true)
		{
			// With an empty path the builder is returned unchanged, so no configuration or startup
			// assemblies are added.
			if (string.IsNullOrEmpty(pluginsConfigPath))
			{
				return hostBuilder;
			}

			var projectPath = hostBuilder.GetSetting(WebHostDefaults.ContentRootKey);
			// A rooted pluginsConfigPath replaces the content root, because Path.Combine keeps
			// only the rooted argument.
			var pluginsConfigRealPath = Path.Combine(projectPath, pluginsConfigPath);

			var pluginsConfiguration = new ConfigurationBuilder()
				.SetBasePath(Path.GetDirectoryName(pluginsConfigRealPath))
				.AddJsonFile(Path.GetFileName(pluginsConfigRealPath), optional: true, reloadOnChange: reloadOnChange)
				.Build();

			hostBuilder.UseConfiguration(pluginsConfiguration);

			var pluginInfoList = new List<PluginInfo>();

			// Only children of each top-level section are read, so
			// "Plugins":[{"Name":"X","Enabled":true}] yields the entry X.
			foreach (var pluginsSection in pluginsConfiguration.GetChildren())
			{
				pluginInfoList.AddRange(GetPluginsInfo(pluginsSection));
			}

			var enabledPluginsName = pluginInfoList
				.Where(plugin => plugin.Enabled)
				.Select(plugin => plugin.Name)
				.ToArray();

			ValidateDuplications(enabledPluginsName);

			hostBuilder.AppendHostingStartupAssemblies(enabledPluginsName);

			return hostBuilder;
		}

		private static IEnumerable<PluginInfo> GetPluginsInfo(IConfiguration pluginsSection)
		{
			var plugins = new List<PluginInfo>();

			foreach (var plugin in pluginsSection.GetChildren())
			{
				if (TryBindPluginInfo(plugin, out var pluginInfo))
				{
					plugins.Add(pluginInfo);
				}
			}

			return plugins;
		}

		private static bool TryBindPluginInfo(IConfiguration plugin, out PluginInfo pluginInfo)
		{
			pluginInfo = new PluginInfo();
			plugin.Bind(pluginInfo);

			// Entries without a usable Name are dropped, and Enabled stays false when it is
			// absent.
			return !string.IsNullOrWhiteSpace(pluginInfo.Name);
		}

		private static void AppendHostingStartupAssemblies(
			this IWebHostBuilder hostBuilder,
			string[] hostingStartupAssemblies)
		{
			if (hostingStartupAssemblies.Length == 0)
			{
				return;
			}

			var assemblies = string.Join(";", hostingStartupAssemblies);
			var previousHostingStartupAssemblies = hostBuilder.GetSetting(WebHostDefaults.HostingStartupAssembliesKey);

			if (!string.IsNullOrEmpty(previousHostingStartupAssemblies))
			{
				// For example, an existing "A" and the names X and Y give "A;X;Y".
				assemblies = previousHostingStartupAssemblies + ";" + assemblies;
			}

			hostBuilder.UseSetting(WebHostDefaults.HostingStartupAssembliesKey, assemblies);
		}

		private static void UseConfiguration(this IWebHostBuilder hostBuilder, IConfiguration configuration)
		{
			hostBuilder.ConfigureAppConfiguration((hostingContext, configurationBuilder) => configurationBuilder.AddConfiguration(configuration));
		}

		private static void ValidateDuplications(string[] names)
		{
			var duplications = names
				.GroupBy(name => name)
				.Where(group => group.Count() > 1)
				.Select(group => group.Key)
				.ToArray();

			if (duplications.Any())
			{
				throw new InvalidOperationException(
					"Plugin configuration duplication(s) were found:\n" + duplications.Aggregate((first, next) => first + "\n" + next));
			}
		}
	}
}
