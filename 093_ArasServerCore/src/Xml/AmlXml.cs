using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// Reads and builds AML items and the SOAP answers that carry them.
	/// </summary>
	public static class AmlXml
	{
		/// <summary>The text of the item's property element, or null when it has none.</summary>
		public static string GetItemProperty(this XmlNode item, string name) => item.GetNodeElement(name);

		/// <summary>Sets an attribute of the item's property element, creating the element when it is missing.</summary>
		public static void SetItemPropertyAttribute(this XmlElement item, string name, string attribute, string value)
		{
			var property = item.SelectSingleNode(name) as XmlElement ?? (XmlElement)item.AppendChild(item.OwnerDocument.CreateElement(name));
			property.SetAttribute(attribute, value);
		}

		/// <summary>Appends the relationship item (imported into the source item's document) to the source item's Relationships element, creating it when it is missing.</summary>
		public static void AddRelationship(this XmlElement relationship, XmlElement sourceItem)
		{
			var relationships = sourceItem.SelectSingleNode("Relationships") ?? sourceItem.AppendChild(sourceItem.OwnerDocument.CreateElement("Relationships"));
			relationships.AppendChild(sourceItem.OwnerDocument.ImportNode(relationship, true));
		}

		/// <summary>Takes the relationship item out of the source item's Relationships element.</summary>
		public static void RemoveRelationship(this XmlNode relationship, XmlNode sourceItem) =>
			sourceItem.SelectSingleNode("Relationships").RemoveChild(relationship);

		/// <summary>The answer envelope whose Result holds this AML.</summary>
		public static string WrapInEnvelope(this string resultAml) =>
			"<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + Soap.EnvelopeNamespace + "\"><SOAP-ENV:Body><Result>" + resultAml +
			"</Result></SOAP-ENV:Body></SOAP-ENV:Envelope>";

		/// <summary>The Result element of the answer's Body, or null when it has none.</summary>
		public static XmlElement GetResultNodeFromResponse(this XmlDocument responseDom) =>
			responseDom.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/Result") as XmlElement;

		/// <summary>The fault string of the answer, or null when it holds no fault.</summary>
		public static string GetFaultString(this XmlDocument responseDom) =>
			responseDom.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']/faultstring")?.InnerText;

		/// <summary>The message of the answer's fault as a user reads it.</summary>
		public static string GetHumanReadableFaultMessage(this XmlDocument responseDom) => responseDom.GetFaultString();

		/// <summary>The fault answer that tells of this exception.</summary>
		public static XmlDocument ToSoapFault(this InnovatorServerException exception)
		{
			var faultDom = BaseXml.CreateNewXMLDocument();
			faultDom.SetErrorMessage(exception.FaultCode, exception.Message);
			return faultDom;
		}
	}
}
