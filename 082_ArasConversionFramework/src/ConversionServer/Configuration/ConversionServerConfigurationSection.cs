using System;
using System.Collections.Generic;
using System.Configuration;

namespace Aras.ConversionFramework.ConversionServer.Configuration
{
    /// <summary>
    /// Represents the configuration section which is required for the Conversion Server.
    /// </summary>
    public class ConversionServerConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The configuration element of an Innovator server.
        /// </summary>
        [ConfigurationProperty("InnovatorServer", IsRequired = true)]
        public InnovatorServerElement InnovatorServer
        {
            // Required, so loading the section fails when this element is missing.
            get { return (InnovatorServerElement)this["InnovatorServer"]; }
            set { this["InnovatorServer"] = value; }
        }

        /// <summary>
        /// The configuration element of an Innovator client.
        /// </summary>
        [ConfigurationProperty("InnovatorClient", IsRequired = false)]
        public InnovatorClientElement InnovatorClient
        {
            // Optional. When absent, the getter still returns an element whose URLs are null.
            get { return (InnovatorClientElement)this["InnovatorClient"]; }
            set { this["InnovatorClient"] = value; }
        }

        /// <summary>
        /// The configuration element of converters.
        /// </summary>
        [ConfigurationProperty("Converters")]
        public ConverterElementCollection Converters
        {
            // There is no setter. The collection is filled from the Converter entries inside
            // Converters.
            get { return (ConverterElementCollection)this["Converters"]; }
        }
    }

    /// <summary>
    /// Represents the configuration element of a temporary folder.
    /// </summary>
    public class TempFolderElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the configuration element of a path to a temporary folder for the Conversion Server.
        /// </summary>
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }
    }

    /// <summary>
    /// Represents the configuration element of an Innovator server.
    /// </summary>
    public class InnovatorServerElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the Innovator server url.
        /// </summary>
        /// <value>
        /// The Innovator server url.
        /// </value>
        [ConfigurationProperty("url", IsRequired = true)]
        public Uri Url
        {
            // The attribute text is converted to a Uri when the configuration loads, so a
            // malformed value fails at load.
            get { return (Uri)this["url"]; }
            set { this["url"] = value; }
        }
    }

    /// <summary>
    /// Represents the configuration element of an Innovator client.
    /// </summary>
    public class InnovatorClientElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the Innovator client public url.
        /// </summary>
        /// <value>
        /// The Innovator client public url.
        /// </value>
        [ConfigurationProperty("url", IsRequired = false)]
        public Uri PublicUrl
        {
            // Read from the "url" attribute, not one named after the property.
            get { return (Uri)this["url"]; }
            set { this["url"] = value; }
        }

        /// <summary>
        /// Gets or sets the Innovator client internal url.
        /// </summary>
        /// <value>
        /// The Innovator client internal url.
        /// </value>
        [ConfigurationProperty("internalUrl", IsRequired = false)]
        public Uri InternalUrl
        {
            get { return (Uri)this["internalUrl"]; }
            set { this["internalUrl"] = value; }
        }
    }

    /// <summary>
    /// Represents the collection of the converter configurations.
    /// </summary>
    [ConfigurationCollection(typeof(ConverterElementCollection), AddItemName = "Converter",
        CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ConverterElementCollection : ConfigurationElementCollection, IEnumerable<ConverterElement>
    {
        /// <summary>
        /// Records each element created by CreateNewElement, in creation order. The typed
        /// enumerator walks this list rather than the base collection.
        /// </summary>
        private readonly List<ConverterElement> elementList = new List<ConverterElement>();

        protected override ConfigurationElement CreateNewElement()
        {
            var converter = new ConverterElement();
            elementList.Add(converter);
            return converter;
        }

        /// <summary>
        /// Converter entries are keyed by their Name.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ConverterElement)element).Name;
        }

        /// <summary>
        /// Hides the base enumerator. foreach over a ConverterElementCollection variable uses this
        /// list, while a variable typed as the base class enumerates the base collection instead.
        /// </summary>
        public new IEnumerator<ConverterElement> GetEnumerator()
        {
            return elementList.GetEnumerator();
        }
    }
}
