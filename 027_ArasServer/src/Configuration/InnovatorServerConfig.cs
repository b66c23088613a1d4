/*
 * Reads the server settings through IConfiguration, one section per concern. Nothing is cached, so
 * every call sees the current configuration, and the database list is rebuilt on each enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Aras.Server.Core;
using Aras.Server.Core.ConfigSections;
using Microsoft.Extensions.Configuration;

namespace Aras.Server.Configuration
{
    /// <summary>
    /// The server's settings, from the keys of InnovatorServer.config's appSettings (and the
    /// ARAS_SERVER_ environment variables and command line over them):
    /// OperatingParameters:{name}, Databases:{id}:ConnectionString and :Provider,
    /// OAuthServers:{name} (a URL pattern), Cache:..., ReportingServices:... and IdentityListManagement:....
    /// </summary>
    internal class InnovatorServerConfig : IInnovatorServerConfig
    {
        private readonly IConfiguration _configuration;

        public InnovatorServerConfig(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public object GetOperatingParameter(string parameterName, object defaultValue)
        {
            // Returns the configured string, or defaultValue itself, untouched, when the key is
            // missing; no conversion to the default's type happens here.
            return _configuration.GetSection("OperatingParameters")[parameterName] ?? defaultValue;
        }

        public DbConnectionConfig GetDbConnectionConfig(string databaseId)
        {
            // Ids match case-insensitively; the result is null when no database has the id.
            return GetDbConnectionConfigs().FirstOrDefault(config => string.Equals(config.Id, databaseId, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<DbConnectionConfig> GetDbConnectionConfigs()
        {
            return _configuration.GetSection("Databases").GetChildren().Select(database => new DbConnectionConfig
            {
                Id = database.Key,
                ConnectionString = database["ConnectionString"],
                Provider = database["Provider"],
            });
        }

        public string GetDBListAsXml()
        {
            // For databases A and B this gives a DBList element with one DB child per database,
            // with id="A" and id="B", in configuration order.
            return new XElement("DBList", GetDbConnectionConfigs().Select(config => new XElement("DB", new XAttribute("id", config.Id)))).ToString();
        }

        public CacheConfig GetCacheSettings()
        {
            // A missing section binds to null, so a new default CacheConfig is returned instead.
            // ReportingServices does the same, while IdentityListManagement returns null in that
            // case.
            return _configuration.GetSection("Cache").Get<CacheConfig>() ?? new CacheConfig();
        }

        public ReportingServicesConfig GetReportingServicesConfig()
        {
            return _configuration.GetSection("ReportingServices").Get<ReportingServicesConfig>() ?? new ReportingServicesConfig();
        }

        public IdentityListManagementConfig GetIdentityListManagementConfig()
        {
            return _configuration.GetSection("IdentityListManagement").Get<IdentityListManagementConfig>();
        }

        public IDictionary<string, string> GetOAuthServerUrls()
        {
            // Each direct child becomes a key and value; a child that is itself a section has a
            // null value.
            return _configuration.GetSection("OAuthServers").GetChildren().ToDictionary(server => server.Key, server => server.Value);
        }
    }
}
