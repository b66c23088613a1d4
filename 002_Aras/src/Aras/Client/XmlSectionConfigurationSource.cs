/*
 * Configuration source that builds an XmlSectionConfigurationProvider for its section path. When
 * no file provider was set, it takes the builder's file provider.
 */
using System.Xml.XPath;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Aras.Client
{
    class XmlSectionConfigurationSource : FileConfigurationSource
    {
        private readonly string _sectionPath;

        public XmlSectionConfigurationSource(string sectionPath)
        {
            _sectionPath = sectionPath;
        }

        public override IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            if(FileProvider == null)
            {
                FileProvider = builder.GetFileProvider();
            }
            // A blank section path is rejected only here, when the provider constructor throws.
            return new XmlSectionConfigurationProvider(this, _sectionPath);
        }
    }
}
