/*
 * Reads the appSettings add entries of one XML config file into a case-insensitive dictionary when
 * the object is built. It never reads the file again after that. GetAppSetting looks keys up there
 * and gives null for a key it does not have.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Aras.Net
{
    /// <summary>
    /// The appSettings (configuration/appSettings/add key value) of one .config file, read once.
    /// A missing file gives no settings.
    /// </summary>
    public class ConfigurationManagerWrapper
    {
        private readonly Dictionary<string, string> _appSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ConfigurationManagerWrapper(string configPath)
        {
            // A relative path is resolved against the current directory.
            ConfigPath = Path.GetFullPath(configPath);
            if (!File.Exists(ConfigPath))
            {
                return;
            }

            // With no resolver, external DTDs and entities in the file are not fetched.
            var document = new XmlDocument { XmlResolver = null };
            document.Load(ConfigPath);
            foreach (XmlElement add in document.SelectNodes("/configuration/appSettings/add"))
            {
                // A repeated key keeps its last value. A missing value attribute gives an empty
                // string, not null.
                _appSettings[add.GetAttribute("key")] = add.GetAttribute("value");
            }
        }

        public string ConfigPath { get; }

        public string GetAppSetting(string key)
        {
            return _appSettings.TryGetValue(key, out var value) ? value : null;
        }
    }
}
