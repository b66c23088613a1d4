/*
 * Registers ASP.NET Core data protection with key files stored under the configured directory,
 * plus the configured application name and key lifetime. A configured certificate is loaded here,
 * during service registration, so a bad path or password fails at startup; without one no
 * certificate protection of the keys is set up here.
 */
using System.IO;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Plugins.DataProtectionKeysFileSystemStorage.Extensions
{
    internal static class ServiceCollectionExtensions
    {
        internal static void AddDataProtection(this IServiceCollection services, PluginOptions pluginOptions)
        {
            var dataProtectionBuilder = services
                .AddDataProtection()
                .SetApplicationName(pluginOptions.ApplicationName)
                .PersistKeysToFileSystem(new DirectoryInfo(pluginOptions.KeysDirectoryPath))
                .SetDefaultKeyLifetime(pluginOptions.DataProtectionKeyLifetime);

            if (pluginOptions.ProtectionCertificate != null)
            {
                dataProtectionBuilder.ProtectKeysWithCertificate(pluginOptions.ProtectionCertificate.Load());
            }
        }
    }
}
