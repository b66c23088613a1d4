/*
 * Builds VaultServerOptions from the Vault configuration section and any storage-plugin delegate
 * registered for dependency injection. Values are validated in a fixed order. The first failure
 * records a reason through HandleFaultResult and returns at once, so options after that point keep
 * their defaults. InitGlobalVariables later turns a recorded failure into a fault on every
 * request.
 */
using System;
using Aras.Vault.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using VBConversions = Microsoft.VisualBasic.CompilerServices.Conversions;

namespace Aras.Vault.Server
{
    internal class ConfigureVaultServerOptions : IConfigureOptions<VaultServerOptions>
    {
        private readonly IConfiguration _vaultServerConfig;
        private readonly ILogger<ConfigureVaultServerOptions> _logger;
        private readonly IServiceProvider _serviceProvider;

        public ConfigureVaultServerOptions(
            IConfiguration vaultServerConfig, ILogger<ConfigureVaultServerOptions> logger, IServiceProvider serviceProvider)
        {
            _vaultServerConfig = vaultServerConfig;
            _logger = logger;
            _serviceProvider = serviceProvider;
        }

        public void Configure(VaultServerOptions options)
        {
            // Resets the failure state first so a fresh options object starts as successful.
            options.InitAppFailedFlag = false;
            options.AppFailedReasonFlag = string.Empty;

            var innovatorServerUrlPath = _vaultServerConfig["InnovatorServerUrl"];
            var localLocation = _vaultServerConfig["LocalPath"];
            var vaultLoginNameValue = _vaultServerConfig["VaultLoginName"];
            var vaultServerNameValue = _vaultServerConfig["VaultServerName"];
            var isPluginStorageValue = _vaultServerConfig["IsPluginStorage"];

            // Records the failure on the options instead of throwing, so the host still starts and
            // the reason is reported per request.
            void HandleFaultResult(string reason)
            {
                options.InitAppFailedFlag = true;
                options.AppFailedReasonFlag = reason;
                _logger.LogWarning("InitApplicationState failed!");

                return;
            }


            // A registered factory delegate with this exact signature is what turns plugin storage
            // on. The config key only has to agree with it.
            var getStoredFile = _serviceProvider.GetService(typeof(Func<string, string, string, string, string, Plugins.Abstractions.IMimeTypeMappingConfiguration, Plugins.Abstractions.IStoredFile>));
            GetStoredFile getStoredFileAction = null;
            if (getStoredFile is Func<string, string, string, string, string, Plugins.Abstractions.IMimeTypeMappingConfiguration, Plugins.Abstractions.IStoredFile> getStoredFileFunc)
            {
                getStoredFileAction = new GetStoredFile(getStoredFileFunc);
            }

            // These two flags are only false together when the key is absent. For example, "TRUE"
            // sets isPluginStorage, "no" sets isPluginStorageObsolete, and a missing key sets
            // neither.
            var isPluginStorageObsolete = isPluginStorageValue != null && !isPluginStorageValue.Equals("true", StringComparison.OrdinalIgnoreCase);
            var isPluginStorage = isPluginStorageValue != null && isPluginStorageValue.Equals("true", StringComparison.OrdinalIgnoreCase);
            var isPluginStorageEnabledByPlugin = getStoredFileAction != null;


            if (isPluginStorageEnabledByPlugin)
            {
                // A plugin is registered but the key says something other than "true": the
                // conflict is treated as a configuration error.
                if (isPluginStorageObsolete)
                {
                    // obsolete ARAS_VAULT_ISPLUGINSTORAGE environment variable obviously wrong configured, not equal to 'true' (case ignored)
                    HandleFaultResult(
                        "Vault Storage Plugin disabled (not equal 'true') by obsolete ARAS_VAULT_ISPLUGINSTORAGE environment variable. " +
                        "Remove ARAS_VAULT_ISPLUGINSTORAGE environment variable as it is obsolete.");
                    return;
                }

                options.IsPluginStorage = true;
                options.GetStoredFile = getStoredFileAction;
            }
            else
            {
                // The key asks for plugin storage, but no plugin delegate was registered.
                if (isPluginStorage)
                {
                    HandleFaultResult("Incorrect Vault Storage Plugin configuration. Use Hosting Startup Plugins for Storage Plugin.");
                    return;
                }

                options.IsPluginStorage = false;
            }

            var setErrorMessageStackTraceValue = _vaultServerConfig["SetErrorMessageStackTrace"];
            // A missing key means false. A present value goes through the Visual Basic boolean
            // conversion.
            options.SetErrorMessageStackTrace = setErrorMessageStackTraceValue != null && VBConversions.ToBoolean(setErrorMessageStackTraceValue);

            // All four keys are required. Any null stops configuration with a format error.
            if (innovatorServerUrlPath is null || localLocation is null || vaultLoginNameValue is null || vaultServerNameValue is null)
            {
                HandleFaultResult("Wrong format of Vault Server config file");
                return;
            }

            options.InnovatorServerUrl = innovatorServerUrlPath;

            options.LocalPath = localLocation;
            options.VaultLoginName = vaultLoginNameValue;
            options.VaultServerName = vaultServerNameValue;

            var enforceUserCredentialsValue = _vaultServerConfig["EnforceUserCredentials"];

            // This is a case-sensitive check, so only the exact strings "0" and "false" disable
            // it. A missing key, "False" or "no" all leave it enabled.
            options.EnforceUserCredentials = enforceUserCredentialsValue != "0" && enforceUserCredentialsValue != "false";

            int cacheControlMaxAge;
            try
            {
                cacheControlMaxAge = GetCacheControlMaxAge();
            }
            catch (InvalidCastException ex)
            {
                HandleFaultResult(ex.Message);
                return;
            }

            options.CacheControlMaxAge = cacheControlMaxAge;
            

            int cacheFlushInterval;
            var flushIntervalConfig = _vaultServerConfig["CacheFlushInterval"];
            if (flushIntervalConfig is null)
            {
                // This default applies only when the key is absent. An unparsable value is a
                // failure, not a fallback.
                cacheFlushInterval = 60 * 10;
            }
            else
            {
                try
                {
                    cacheFlushInterval = VBConversions.ToInteger(flushIntervalConfig);
                }
                catch (InvalidCastException ex)
                {
                    _logger.LogError(ex, "Wrong CacheFlushInterval value!");
                    HandleFaultResult("Wrong format of Vault Server config file");
                    return;
                }
            }

            options.CacheFlushInterval = cacheFlushInterval;

            var vaultTreeConfigValue = _vaultServerConfig["VaultTreeConfig"];
            // The default "1,2,29" adds up to 32 and passes the check below.
            var vaultTreeString = !string.IsNullOrEmpty(vaultTreeConfigValue) ? vaultTreeConfigValue : "1,2,29";
            var treeConfig = vaultTreeString.Split(',');
            var sum = 0;

            for (var i = 0; i <= treeConfig.Length - 1; i++)
            {
                // Each entry is normalised by converting it to a short and back, so "02" is stored
                // as "2".
                treeConfig[i] = VBConversions.ToString(VBConversions.ToShort(treeConfig[i]));
                sum += Convert.ToInt32(treeConfig[i], System.Globalization.CultureInfo.InvariantCulture);
            }

            // Example: "4,4,24" sums to 32 and is accepted, while "4,4,4" sums to 12 and fails.
            if (sum != 32)
            {
                HandleFaultResult("VaultServer/TreeConfig sequence does not add to 32");
                return;
            }

            // The options receive a copy, so later changes to the local array are not shared.
            options.VaultTreeConfig = (string[])treeConfig.Clone();
        }

        /// <summary>
        /// Returns the default when the key is missing and the parsed integer when it parses.
        /// Otherwise it logs and throws InvalidCastException, which Configure turns into a recorded
        /// failure.
        /// </summary>
        private int GetCacheControlMaxAge()
        {
            var controlMaxAgeValue = _vaultServerConfig["CacheControlMaxAge"];
            if (controlMaxAgeValue is null)
            {
                return 2628000;
            }

            if (int.TryParse(controlMaxAgeValue, out var parsed))
            {
                return parsed;
            }

            _logger.LogError("Wrong CacheControlMaxAge config parameter value!");
            throw new InvalidCastException("Wrong format of Vault Server config file. Check CacheControlMaxAge parameter");
        }
    }
}
