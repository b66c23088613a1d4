using Microsoft.Extensions.Configuration;

namespace Aras.Client
{
	/// <summary>
	/// Provides extension methods for <see cref="IConfigurationBuilder"/>.
	/// </summary>
	internal static class ConfigurationBuilderExtensions
	{
		/// <summary>
		/// Adds the configuration source of the customHeaders XML section.
		/// </summary>
		/// <param name="configuration">The <see cref="IConfigurationBuilder"/> to add to.</param>
		/// <param name="path">The full path of the XML file.</param>
		public static IConfigurationBuilder AddXmlCustomHeadersSection(this IConfigurationBuilder configuration, string path)
		{
			return configuration.AddConfigurationSource(path, "/configuration/customHeaders");
		}

		/// <summary>
		/// Adds the configuration source of the staticContent XML section.
		/// </summary>
		/// <param name="configuration">The <see cref="IConfigurationBuilder"/> to add to.</param>
		/// <param name="path">The full path of the XML file.</param>
		public static IConfigurationBuilder AddXmlStaticContentSection(this IConfigurationBuilder configuration, string path)
		{
			return configuration.AddConfigurationSource(path, "/configuration/staticContent");
		}

		/// <summary>
		/// Both public section helpers go through here, so every XML section source shares the same
		/// rules: a missing file is tolerated and edits to it are not picked up while running.
		/// </summary>
		private static IConfigurationBuilder AddConfigurationSource(this IConfigurationBuilder configuration, string path, string sectionPath)
		{
			// bind the section and fill configuration values by tuple{key, value}
			IConfigurationSource configurationSource = new XmlSectionConfigurationSource(sectionPath)
			{
				Path = path,
				Optional = true,
				// changes in value will not trigger a reload
				ReloadOnChange = false
			};

			// Sources added later override earlier ones for the same key, so the call order in
			// startup decides which section wins on a conflict.
			configuration.Add(configurationSource);
			return configuration;
		}
	}
}
