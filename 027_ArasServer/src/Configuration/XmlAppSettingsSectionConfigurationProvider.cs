using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Aras.Server.Configuration
{
  /// <summary>
  /// Represents a configuration provider that reads key-value pairs from the appSettings section of an XML configuration file.
  /// </summary>
  internal class XmlAppSettingsSectionConfigurationProvider : FileConfigurationProvider
  {
    private const string AppSettingsSectionPath = "/configuration/appSettings";

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlAppSettingsSectionConfigurationProvider"/> class.
    /// </summary>
    /// <param name="source">The <see cref="FileConfigurationSource"/> from which to load key-value pairs.</param>
    internal XmlAppSettingsSectionConfigurationProvider(FileConfigurationSource source)
      : base(source)
    {
    }

    /// <summary>
    /// Loads configuration values from the specified stream that contains XML configuration.
    /// </summary>
    /// <param name="stream">The stream that contains XML configuration values.</param>
    public override void Load(Stream stream)
    {
      var xmlDocument = new XmlDocument();
      xmlDocument.Load(stream);

      // A file without /configuration/appSettings leaves Data unchanged, so it contributes no
      // keys.
      XmlNode appSettingsNode = xmlDocument.SelectSingleNode(AppSettingsSectionPath);
      if (appSettingsNode != null)
      {
        var configValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (XmlNode childNode in appSettingsNode)
        {
          // Only elements are read, so comments and whitespace inside the section are skipped.
          if (childNode.NodeType == XmlNodeType.Element)
          {
            string key = childNode.Attributes["key"]?.InnerText;
            string value = childNode.Attributes["value"]?.InnerText;

            // Entries with a blank key or no value attribute are ignored; an empty value string is
            // still kept. When a key repeats, the last entry wins.
            if (!String.IsNullOrWhiteSpace(key) && value != null)
            {
              configValues[key] = value;
            }
          }
        }

        // Data is replaced as a whole, so on reload the keys that were removed from the file
        // disappear.
        Data = configValues;
      }
    }
  }
}
