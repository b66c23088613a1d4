/*
 * Defines the configuration section the PDF converter reads: a required ConvertionTool element
 * whose required path attribute gives the location passed to the Prince wrapper when a conversion
 * starts.
 */
using System.Configuration;

namespace Aras.Publishing.Configuration
{
    public class PdfConverterConfig : ConfigurationSection
    {
        [ConfigurationProperty("ConvertionTool", IsRequired = true)]
        public ConvertionToolParamElement ConvertionTool
        {
            get { return (ConvertionToolParamElement)this["ConvertionTool"]; }
            set { this["ConvertionTool"] = value; }
        }
    }

    public class ConvertionToolParamElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }
    }
}
