using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Aras.ConversionFramework.ConversionServer.Configuration;
using Aras.ConversionFramework.Converter;

namespace Backend.Tests.Support;

/// <summary>
/// The one locator (ConversionServer.xml beside the test output) and config file that the
/// process-wide conversion configuration manager reads. Tests write the config and wait until
/// the manager's watcher has reloaded it; a write whose change event fell into a reload is made again,
/// and a config the manager never loads fails the test that wrote it.
/// </summary>
public static class ConversionServerConfig
{
    private static readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N") + ".config");

    static ConversionServerConfig()
    {
        File.WriteAllText(ConfigPath, "<configuration/>");
        File.WriteAllText(Path.Combine(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..")), "ConversionServer.xml"), "<ConfigFilePath value=\"" + ConfigPath + "\"/>");
    }

    public static ConversionServerConfigurationSection Write(string config, Func<ConversionServerConfigurationSection, bool> loaded)
    {
        for (int attempt = 0; attempt < 10; attempt++)
        {
            File.WriteAllText(ConfigPath, config);
            for (int i = 0; i < 20; i++)
            {
                try
                {
                    if (ConversionConfigurationManager.GetInstance().GetConverterConfiguration()?.GetSection("ConversionServer") is ConversionServerConfigurationSection section && loaded(section))
                    {
                        return section;
                    }
                }
                catch (ConfigurationErrorsException)
                {
                }
                Thread.Sleep(50);
            }
        }
        throw new Xunit.Sdk.XunitException("The conversion configuration manager did not load the config written to " + ConfigPath + ": its file watchers reported no change.");
    }
}
