using System.Xml;

namespace Aras.Vault.Server.Utils
{
    /// <summary>
    /// SOAP envelope and AML item helpers for the documents the vault sends and receives.
    /// </summary>
    internal static class XmlUtils
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string FaultPath = "/*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']";

        internal static XmlDocument CreateXmlDocument() => new XmlDocument { XmlResolver = null };

        /// <summary>
        /// Clears the document and gives it an empty envelope; returns its Body.
        /// </summary>
        internal static XmlElement MakeBody(XmlDocument doc)
        {
            doc.RemoveAll();
            var envelope = doc.AppendChild(doc.CreateElement("SOAP-ENV", "Envelope", SoapNamespace));
            return (XmlElement)envelope.AppendChild(doc.CreateElement("SOAP-ENV", "Body", SoapNamespace));
        }

        /// <summary>
        /// A fault envelope; its detail holds an empty legacy_faultactor for a stack trace.
        /// </summary>
        internal static XmlDocument MakeFault(string faultString, bool isServerFault)
        {
            var doc = CreateXmlDocument();
            var fault = MakeBody(doc).AppendChild(doc.CreateElement("SOAP-ENV", "Fault", SoapNamespace));
            fault.AppendChild(doc.CreateElement("faultcode")).InnerText = isServerFault ? "SOAP-ENV:Server" : "1";
            fault.AppendChild(doc.CreateElement("faultstring")).InnerText = faultString;
            fault.AppendChild(doc.CreateElement("detail")).AppendChild(doc.CreateElement("legacy_faultactor"));
            return doc;
        }

        /// <summary>
        /// True when the document holds a SOAP fault; a "no items found" fault (code 0) counts
        /// only when <paramref name="ignoreNoItemsFound"/> is false.
        /// </summary>
        internal static bool HasFault(XmlDocument doc, bool ignoreNoItemsFound = false)
        {
            var fault = doc?.SelectSingleNode(FaultPath);
            if (fault == null)
            {
                return false;
            }

            return !(ignoreNoItemsFound && string.Equals(fault.SelectSingleNode("faultcode")?.InnerText, "0", StringComparison.Ordinal));
        }

        internal static string GetFaultString(XmlDocument doc) => doc?.SelectSingleNode(FaultPath + "/faultstring")?.InnerText;

        internal static string GetItemProperty(XmlElement item, string propertyName) => item?.SelectSingleNode(propertyName)?.InnerText;

        internal static void SetItemProperty(XmlDocument doc, XmlElement item, string propertyName, string value)
        {
            var property = item.SelectSingleNode(propertyName) ?? item.AppendChild(doc.CreateElement(propertyName));
            property.InnerText = value;
        }

        internal static void RemoveItemProperty(XmlElement item, string propertyName)
        {
            var property = item.SelectSingleNode(propertyName);
            property?.ParentNode.RemoveChild(property);
        }
    }
}
