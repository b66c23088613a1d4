/*
 * Defines one configuration element with a required name attribute and a required type attribute,
 * both read and written through the base indexer.
 */
using System.Configuration;

namespace Aras.ConversionFramework.ConversionServer.Configuration
{
    public class ConverterElement : ConfigurationElement
    {
        /// <summary>
        /// IsKey marks name as the element's key property, and IsRequired makes loading fail when
        /// the attribute is absent.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get { return (string)this["type"]; }
            set { this["type"] = value; }
        }

    }
}
