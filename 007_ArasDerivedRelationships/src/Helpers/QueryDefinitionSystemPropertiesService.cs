using System.Xml;
using System.Xml.Linq;
using Aras.IOM;
using Aras.Server.Core.Constants;

namespace Aras.DerivedRelationships.Helpers
{
    /// <summary>
    /// Strips what the server keeps by itself from a query definition's AML before it is stored
    /// as an implementation query: the system properties of the definition and of its
    /// relationships, and the query's own name and id attributes.
    /// </summary>
    internal sealed class QueryDefinitionSystemPropertiesService : ISystemPropertiesService
    {
        public void CleanupSystemProperties(Item item)
        {
            foreach (XmlElement property in item.node.SelectNodes("descendant-or-self::*[../self::Item]").Cast<XmlElement>().ToList())
            {
                if (SystemProperties.IsMatch(property.LocalName))
                {
                    property.ParentNode.RemoveChild(property);
                }
            }
        }

        public void CleanupImplementationQuery(Item item)
        {
            foreach (XmlElement node in item.node.SelectNodes("descendant-or-self::Item").Cast<XmlElement>())
            {
                node.RemoveAttribute("id");
                node.RemoveAttribute("isNew");
                node.RemoveAttribute("isTemp");
            }
        }

        public string GetPrettyXmlString(string xml) => XElement.Parse(xml).ToString();
    }
}
