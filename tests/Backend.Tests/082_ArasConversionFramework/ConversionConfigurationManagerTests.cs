using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Aras.ConversionFramework.ConversionServer.Configuration;
using Aras.ConversionFramework.Converter;
using Xunit;

namespace Backend.Tests.ConversionFramework
{
    public class ConversionConfigurationManagerTests
    {
        private const string Config = "<?xml version=\"1.0\"?><configuration><configSections>"
            + "<section name=\"ConversionServer\" type=\"Aras.ConversionFramework.ConversionServer.Configuration.ConversionServerConfigurationSection, Aras.ConversionFramework\"/>"
            + "</configSections><ConversionServer>{0}<Converters><Converter name=\"Test\" type=\"{1}\"/></Converters></ConversionServer></configuration>";
        private const string Server = "<InnovatorServer url=\"http://localhost/InnovatorServer/Server/InnovatorServer.aspx\"/>";

        private static string ConverterType(ConversionServerConfigurationSection section) =>
            section.Converters.Where(converter => converter.Name == "Test").Select(converter => converter.Type).SingleOrDefault();

        /// <summary>
        /// The locator ConversionServer.xml beside the application's folder names the config; the
        /// manager reads it once and again when the config changes.
        /// </summary>
        [Fact]
        public void GetConverterConfiguration_ReadsTheLocatedConfigAndReloadsItWhenItChanges()
        {
            string locator = Path.Combine(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..")), "ConversionServer.xml");
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, string.Format(Config, Server, "First, Converters"));
            File.WriteAllText(locator, "<ConfigFilePath value=\"" + config + "\"/>");
            try
            {
                var manager = ConversionConfigurationManager.GetInstance();
                var section = (ConversionServerConfigurationSection)manager.GetConverterConfiguration().GetSection("ConversionServer");
                Assert.Equal(new Uri("http://localhost/InnovatorServer/Server/InnovatorServer.aspx"), section.InnovatorServer.Url);
                Assert.Null(section.InnovatorClient.PublicUrl);
                Assert.Equal("First, Converters", ConverterType(section));

                var first = manager.GetConverterConfiguration();
                File.WriteAllText(config, string.Format(Config, Server, "Second, Converters"));
                for (int i = 0; i < 100 && manager.GetConverterConfiguration() == first; i++)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal("Second, Converters", ConverterType((ConversionServerConfigurationSection)manager.GetConverterConfiguration().GetSection("ConversionServer")));
            }
            finally
            {
                File.Delete(locator);
                File.Delete(config);
            }
        }

        [Fact]
        public void Section_WithoutInnovatorServerFailsToLoad()
        {
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, string.Format(Config, string.Empty, "First, Converters"));
            try
            {
                var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = config }, ConfigurationUserLevel.None);
                Assert.Throws<ConfigurationErrorsException>(() => configuration.GetSection("ConversionServer"));
            }
            finally
            {
                File.Delete(config);
            }
        }
    }
}
