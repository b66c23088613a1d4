/*
 * Maps a vault.config section to typed elements. Each mimeType element, keyed by its value, holds
 * header elements keyed by name. One generic collection class serves both levels and derives
 * element keys by type.
 */
using System.Configuration;

namespace Aras.Vault.Core
{
    /// <summary>
    /// &lt;mimeTypeModule&gt;&lt;mimeTypes&gt;&lt;mimeType value="..."&gt;&lt;headers&gt;&lt;header name="..." value="..."/&gt;
    /// in vault.config: headers sent with files of a MIME type.
    /// </summary>
    internal class MimeTypeModuleConfigurationSection : global::System.Configuration.ConfigurationSection
    {
        [ConfigurationProperty("mimeTypes")]
        [ConfigurationCollection(typeof(MimeType), AddItemName = "mimeType")]
        public ConfigurationElementCollection<MimeType> MimeTypeCollection => (ConfigurationElementCollection<MimeType>)this["mimeTypes"];
    }

    internal class MimeType : ConfigurationElement
    {
        [ConfigurationProperty("value", IsKey = true, IsRequired = true)]
        public string Value => (string)this["value"];

        [ConfigurationProperty("headers")]
        [ConfigurationCollection(typeof(Header), AddItemName = "header")]
        public ConfigurationElementCollection<Header> Headers => (ConfigurationElementCollection<Header>)this["headers"];

        internal string Key => Value;
    }

    internal class Header : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name => (string)this["name"];

        [ConfigurationProperty("value")]
        public string Value => (string)this["value"];

        internal string Key => Name;
    }

    internal class ConfigurationElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
    {
        /// <summary>
        /// Creates a new T for each add element that the configuration system reads.
        /// </summary>
        protected override ConfigurationElement CreateNewElement() => new T();

        /// <summary>
        /// MimeType is keyed by its value and Header by its name; any other element type is keyed
        /// by the element object itself, so such elements are always distinct.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) => element switch
        {
            MimeType mimeType => mimeType.Key,
            Header header => header.Key,
            _ => element
        };
    }
}
