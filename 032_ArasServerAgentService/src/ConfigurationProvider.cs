/*
 * Reads the agent's settings from a configuration file path supplied by the caller. OAuth client
 * and token-validation settings come through ConfigurationReader with the "oauth" name. Conversion
 * settings come from the "Innovator" section of a mapped exe configuration, and replication
 * settings come from XML deserialization. Nothing is cached, so each call opens and reads the file
 * again.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Aras.ConversionFramework.Settings;
using Aras.OAuth.Configuration;
using Aras.Server.Agent.Configuration;
using Aras.Server.Configuration;

namespace Aras.Server.Agent.Service
{
    internal static class ConfigurationProvider
    {
        public static ClientConfiguration GetOAuthClientConfiguration(string configPath)
        {
            IConfigurationReader reader = new ConfigurationReader(configPath, "oauth");
            ClientConfiguration section = reader.GetClientConfiguration();

            return section;
        }

        public static IConversionSettings GetConversionConfiguration(string configPath)
        {
            // The file map lets an arbitrary path be opened as an exe configuration, and
            // ConfigurationUserLevel.None adds no per-user overlay.
            ExeConfigurationFileMap map = new() { ExeConfigFilename = configPath };
            global::System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            InnovatorConversionConfiguration conversionConfigurationSection = InnovatorConfigurationSection.LoadConversionConfiguration(config.GetSection("Innovator"));

            return conversionConfigurationSection.Conversion;
        }

        public static ReplicationSettings GetReplicationConfiguration(string configPath)
        {
            // This default instance is returned unchanged unless the root element is marked
            // enabled.
            ReplicationSettings replicationSettings = new();
            XmlSerializer xmlSerializer = new(typeof(ReplicationSettings));
            using (var xmlReader = XmlReader.Create(configPath))
            {
                // MoveToContent places the reader on the root element, so GetAttribute reads the
                // root's status and Deserialize starts from that element.
                xmlReader.MoveToContent();
                string status = xmlReader.GetAttribute("status");
                // The comparison ignores case, so "Enabled" also counts; a missing attribute gives
                // null, which never matches.
                if ("enabled".Equals(status, StringComparison.OrdinalIgnoreCase))
                {
                    replicationSettings = (ReplicationSettings)xmlSerializer.Deserialize(xmlReader);
                }
                // The check also runs on the default instance. One cycle node without a db value
                // rejects the whole file rather than being skipped.
                if (replicationSettings.ReplicationCycles.Any(rc => string.IsNullOrEmpty(rc.DB)))
                {
                    throw new ArgumentException("Wrong format of replication.config file - attribute 'db' is missing in one or more nodes.");
                }
            }

            return replicationSettings;
        }

        public static TokenValidationConfiguration GetTokenValidationConfiguration(string configPath)
        {
            IConfigurationReader reader = new ConfigurationReader(configPath, "oauth");
            TokenValidationConfiguration section = reader.GetTokenValidationConfiguration();

            return section;
        }
    }
}
