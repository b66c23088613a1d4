/*
 * Tests conversion server configuration: one test has the manager pick up the config named by the
 * locator and reload it after a change, even under concurrent reads; the other checks that a
 * section without InnovatorServer fails to load. Both fill the Config template, whose {0} takes
 * the InnovatorServer element and {1} the type of the converter named Test.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Aras.ConversionFramework.ConversionServer.Configuration;
using Aras.ConversionFramework.Converter;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ConversionFramework
{
    /// <summary>
    /// Tests in this collection run one after another, since they share the ConversionServer.xml
    /// locator.
    /// </summary>
    [Collection("ConversionServer.xml")]
    public class ConversionConfigurationManagerTests
    {
        private const string Config = "<?xml version=\"1.0\"?><configuration><configSections>"
            + "<section name=\"ConversionServer\" type=\"Aras.ConversionFramework.ConversionServer.Configuration.ConversionServerConfigurationSection, Aras.ConversionFramework\"/>"
            + "</configSections><ConversionServer>{0}<Converters><Converter name=\"Test\" type=\"{1}\"/></Converters></ConversionServer></configuration>";
        private const string Server = "<InnovatorServer url=\"http://localhost/InnovatorServer/Server/InnovatorServer.aspx\"/>";

        /// <summary>
        /// Type of the converter named Test, or null if there is none; SingleOrDefault throws if
        /// two share the name.
        /// </summary>
        private static string ConverterType(ConversionServerConfigurationSection section) =>
            section.Converters.Where(converter => converter.Name == "Test").Select(converter => converter.Type).SingleOrDefault();

        /// <summary>
        /// The locator beside the application's folder names the config; the manager reads it
        /// and again when the config changes, also after the locator and the config were read at once
        /// (a read changes the last access, which both watchers report) again and again.
        /// </summary>
        [Fact]
        public void GetConverterConfiguration_ReadsTheLocatedConfigAndReloadsItWhenItChanges()
        {
            // Write gets the config text and a check that passes once the loaded section names
            // First, Converters.
            var section = ConversionServerConfig.Write(string.Format(Config, Server, "First, Converters"), s => ConverterType(s) == "First, Converters");
            Assert.Equal(new Uri("http://localhost/InnovatorServer/Server/InnovatorServer.aspx"), section.InnovatorServer.Url);
            Assert.Null(section.InnovatorClient.PublicUrl);

            // The locator sits one folder above the application base directory; its value
            // attribute holds the config path.
            string locator = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "ConversionServer.xml");
            string config = System.Xml.Linq.XElement.Load(locator).Attribute("value").Value;
            for (int i = 0; i < 100; i++)
            {
                // Each pass reads both files at once, then pauses 5 ms; a hundred passes precede
                // the rewrite.
                System.Threading.Tasks.Parallel.Invoke(() => File.ReadAllBytes(locator), () => File.ReadAllBytes(config));
                Thread.Sleep(5);
            }
            // The manager must now report Second, Converters, showing it reloaded after all those
            // reads.
            ConversionServerConfig.Write(string.Format(Config, Server, "Second, Converters"), s => ConverterType(s) == "Second, Converters");
        }

        [Fact]
        public void Section_WithoutInnovatorServerFailsToLoad()
        {
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, string.Format(Config, string.Empty, "First, Converters"));
            try
            {
                // Opening only maps the file; the section is parsed in GetSection, where the
                // missing InnovatorServer element must throw.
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
