/*
 * Hooks into web host startup to read this plugin's options section, bind it onto PluginOptions
 * and register data protection from them.
 */
using System;
using System.Reflection;
using Aras.Cryptography;
using Aras.Cryptography.Certificates;
using Aras.Plugins.DataProtectionKeysFileSystemStorage.Extensions;
using Aras.Plugins.Infrastructure;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Plugins.DataProtectionKeysFileSystemStorage
{
    public class HostingStartup : IHostingStartup
    {
        public void Configure(IWebHostBuilder builder)
        {
            builder.ConfigureServices((hostingContext, services) =>
            {
                Assembly pluginAssembly = typeof(HostingStartup).Assembly;
                var configuration = hostingContext.Configuration.GetPluginConfiguration(pluginAssembly);

                // When the plugin is absent or disabled the configuration is empty, so Bind keeps
                // these defaults: ./App_Data, the entry assembly name and a 90-day key lifetime.
                var pluginOptions = new PluginOptions();
                configuration.Bind(pluginOptions);

                services.AddDataProtection(pluginOptions);
            });
        }
    }

    internal class PluginOptions
    {
        public string KeysDirectoryPath { get; set; } = "./App_Data";

        /// <summary>
        /// GetEntryAssembly can return null, and then the application name is null.
        /// </summary>
        public string ApplicationName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name;

        public TimeSpan DataProtectionKeyLifetime { get; set; } = TimeSpan.FromDays(90);

        /// <summary>
        /// Stays null unless configured, and null skips certificate protection of the key files.
        /// </summary>
        public CertificateDescriptor ProtectionCertificate { get; set; }
    }

    internal class CertificateDescriptor
    {
        public string FilePath { get; set; }

        public string Password { get; set; }
    }
}
