/*
 * Reads database names out of an XML list: each id attribute of a DB element under a DBList root
 * becomes one entry, in document order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace Aras.OAuth.Server
{
    internal class DbListResponseParser : IDbListResponseParser
    {
        public IEnumerable<string> Parse(string response)
        {
            var result = new List<string>();
            // Null or empty input yields an empty list instead of reaching the XML parser;
            // malformed non-empty XML still throws from LoadXml.
            if (string.IsNullOrEmpty(response))
            {
                return result;
            }

            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(response);

            var xPathNavigator = xmlDocument.CreateNavigator();
            // For example, <DBList><DB id="A"/><DB id="B"/></DBList> gives A and B, while a
            // differently named root gives an empty list.
            var xpathNodeIterator = xPathNavigator.Select("DBList/DB/@id");
            while (xpathNodeIterator.MoveNext())
            {
                result.Add(xpathNodeIterator.Current.Value);
            }

            return result;
        }
    }
}
