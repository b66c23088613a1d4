using System.Configuration;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// Where to load a certificate from: a file, or a search of a certificate store.
    /// </summary>
    internal class CertificateElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.SourceType, DefaultValue = CertificateSourceType.File)]
        internal CertificateSourceType SourceType => (CertificateSourceType)this[Constants.SourceType];

        [ConfigurationProperty(Constants.FilePath)]
        internal string FilePath => (string)this[Constants.FilePath];

        /// <summary>
        /// A relative FilePath is taken from the folder of the file that holds this element.
        /// </summary>
        internal string AbsoluteFilePath => string.IsNullOrEmpty(FilePath) || string.IsNullOrEmpty(ElementInformation.Source)
            ? FilePath
            : Path.GetFullPath(FilePath, Path.GetDirectoryName(ElementInformation.Source));

        /// <summary>
        /// As written in the file, possibly encrypted.
        /// </summary>
        [ConfigurationProperty(Constants.Password)]
        internal string Password => (string)this[Constants.Password];

        [ConfigurationProperty(Constants.StoreName)]
        internal StoreName? StoreName => (StoreName?)this[Constants.StoreName];

        [ConfigurationProperty(Constants.StoreLocation)]
        internal StoreLocation? StoreLocation => (StoreLocation?)this[Constants.StoreLocation];

        [ConfigurationProperty(Constants.FindType)]
        internal X509FindType? FindType => (X509FindType?)this[Constants.FindType];

        [ConfigurationProperty(Constants.FindValue)]
        internal string FindValue => (string)this[Constants.FindValue];

        [ConfigurationProperty(Constants.ValidOnly, DefaultValue = true)]
        internal bool ValidOnly => (bool)this[Constants.ValidOnly];
    }
}
