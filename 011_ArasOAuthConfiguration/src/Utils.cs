/*
 * Builds a ConfigurationReader for a file, reporting a missing OAuth section as false instead of
 * throwing.
 */
using System.Configuration;

namespace Aras.OAuth.Configuration
{
    internal static class Utils
    {
        internal static bool TryInitializeConfigurationReader(
            string configPath,
            string sectionName,
            out IConfigurationReader configurationReader)
        {
            configurationReader = null;

            try
            {
                configurationReader = new ConfigurationReader(configPath, sectionName);
                return true;
            }
            catch (ConfigurationErrorsException ex) when (ex.Message == "Missing oauth configuration section")
            {
                // The catch matches by message text, so every other configuration error still
                // propagates.
                return false;
            }
        }
    }
}
