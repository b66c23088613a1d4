/*
 * Returns cached item metadata and dates as SOAP result documents. GetItemsTypeMetadata packs the
 * cache's metadata for one type into a Result element's text, using the ItemType packer only for
 * type ItemType in any letter case. GetItemsDateMetadata writes a formatted date directly into the
 * SOAP result element, not into a Result child.
 */
using Aras.Server.Client;
using System;
using System.Globalization;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal class ItemsMetadataService : IItemsMetadataService
    {
        private readonly ICacheDates _cacheDates;
        public ItemsMetadataService(ICacheDates cacheDates)
        {
            _cacheDates = cacheDates;
        }
        public XmlDocument GetItemsTypeMetadata(string type)
        {
            var result = Core.BaseXml.CreateNewXMLDocument();
            var response = Core.Soap.MakeBordersImplementation(result);
            var resultNode = (XmlElement)response.AppendChild(result.CreateElement("Result"));
            if (string.Equals(type, "ItemType", StringComparison.OrdinalIgnoreCase))
            {
                resultNode.InnerText = Core.CacheHelper.PackItemTypesMetadataResponse(_cacheDates.GetItemsMetadata(type));
            }
            else
            {
                resultNode.InnerText = Core.CacheHelper.PackItemsMetadataResponse(_cacheDates.GetItemsMetadata(type));
            }

            return result;
        }

        public XmlDocument GetItemsDateMetadata(DateTime date)
        {
            var result = Core.BaseXml.CreateNewXMLDocument();
            var response = Core.Soap.MakeBordersImplementation(result);
            // Uses the invariant culture, to hundredths of a second and with no time zone
            // designator, so the output does not vary with server culture.
            response.InnerText = date.ToString("yyyy-MM-ddTHH:mm:ss.ff", System.Globalization.CultureInfo.InvariantCulture);

            return result;
        }
    }
}
