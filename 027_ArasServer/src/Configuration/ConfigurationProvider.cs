/*
 * Reads the "oauth" configuration under a given path and returns either the OAuth client settings
 * or the token validation settings. Each method builds a new reader on every call. Each returns
 * null when the reader cannot be created or lacks the requested section, so callers must treat
 * null as "not configured".
 */
using Aras.OAuth.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Aras.Server.Configuration
{
  internal static class ConfigurationProvider
  {
    public static ClientConfiguration GetOAuthClientConfiguration(string configPath)
    {
      bool isConfigurationReaderCreated = Aras.OAuth.Configuration.Utils.TryInitializeConfigurationReader(configPath, "oauth", out IConfigurationReader configurationReader);
      if (!isConfigurationReaderCreated || !configurationReader.HasClientConfiguration)
        return null;
      
      return configurationReader.GetClientConfiguration();
    }

    public static TokenValidationConfiguration GetTokenValidationConfiguration(string configPath)
    {
      bool isConfigurationReaderCreated = Aras.OAuth.Configuration.Utils.TryInitializeConfigurationReader(configPath, "oauth", out IConfigurationReader configurationReader);
      if (!isConfigurationReaderCreated || !configurationReader.HasTokenValidationConfiguration)
        return null;

      return configurationReader.GetTokenValidationConfiguration();
    }
  }
}
