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
    [Collection("ConversionServer.xml")]
    public class ConversionConfigurationManagerTests
    {
        private const string Config = "<?xml version=\"1.0\"?><configuration><configSections>"
            + "<section name=\"ConversionServer\" type=\"Aras.ConversionFramework.ConversionServer.Configuration.ConversionServerConfigurationSection, Aras.ConversionFramework\"/>"
            + "</configSections><ConversionServer>{0}<Converters><Converter name=\"Test\" type=\"{1}\"/></Converters></ConversionServer></configuration>";
        private const string Server = "<InnovatorServer url=\"http://localhost/InnovatorServer/Server/InnovatorServer.aspx\"/>";

        private static string ConverterType(ConversionServerConfigurationSection section) =>
            section.Converters.Where(converter => converter.Name == "Test").Select(converter => converter.Type).SingleOrDefault();

        /// <summary>
        /// The section once the manager's reload shows the converter type; a read while the file
        /// is being replaced throws until the reload.
        /// </summary>
        private static ConversionServerConfigurationSection WaitForConverter(ConversionConfigurationManager manager, string type)
        {
            ConversionServerConfigurationSection section = null;
            for (int i = 0; i < 100 && ConverterType(section ?? new ConversionServerConfigurationSection()) != type; i++)
            {
                Thread.Sleep(50);
                try { section = (ConversionServerConfigurationSection)manager.GetConverterConfiguration()?.GetSection("ConversionServer"); }
                catch (ConfigurationErrorsException) { }
            }
            return section;
        }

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
                var section = WaitForConverter(manager, "First, Converters");
                Assert.Equal(new Uri("http://localhost/InnovatorServer/Server/InnovatorServer.aspx"), section.InnovatorServer.Url);
                Assert.Null(section.InnovatorClient.PublicUrl);
                Assert.Equal("First, Converters", ConverterType(section));

                File.WriteAllText(config, string.Format(Config, Server, "Second, Converters"));
                Assert.Equal("Second, Converters", ConverterType(WaitForConverter(manager, "Second, Converters")));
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
