using System.Security;
using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// The server's XML documents and the AML property values in them.
	/// </summary>
	public static class BaseXml
	{
		/// <summary>An empty document that keeps white space and resolves no external entities.</summary>
		public static XmlDocument CreateNewXMLDocument()
		{
			return new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
		}

		/// <summary>Such a document loaded with the XML text.</summary>
		public static XmlDocument CreateNewXMLDocument(string xml)
		{
			var document = CreateNewXMLDocument();
			document.LoadXml(xml);
			return document;
		}

		/// <summary>The text of the item's child element of that name (the id of the item it holds), or null when it has none.</summary>
		public static string GetNodeElement(this XmlNode item, string name)
		{
			foreach (XmlNode child in item.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element && child.LocalName == name)
					return child.SelectSingleNode("Item") is XmlElement nested ? nested.GetAttribute("id") : child.InnerText;
			}
			return null;
		}

		/// <summary>The first node the XPath selects under the parent, or null; all the matches come out.</summary>
		public static XmlNode GetNodeIfExists(XmlNode parent, string xpath, out XmlNodeList nodes)
		{
			nodes = parent?.SelectNodes(xpath);
			return nodes != null && nodes.Count > 0 ? nodes[0] : null;
		}

		/// <summary>Whether the item has a child element of that name with text; the text comes out.</summary>
		public static bool TryGetNotEmptyElementValue(XmlNode item, string name, out string value)
		{
			value = item?.GetNodeElement(name);
			return !string.IsNullOrEmpty(value);
		}

		/// <summary>The parent's child element of that name, appended first when it has none.</summary>
		public static XmlElement AppendNewElementIfNotExist(this XmlNode parent, string name)
		{
			return parent.SelectSingleNode(name) as XmlElement ?? AppendNewNode(parent, name);
		}

		/// <summary>Appends a new element of that name to the parent and answers it.</summary>
		public static XmlElement AppendNewNode(this XmlNode parent, string name)
		{
			return (XmlElement)parent.AppendChild((parent.OwnerDocument ?? (XmlDocument)parent).CreateElement(name));
		}

		/// <summary>Imports the node, with its children, into the document and appends it to the parent; answers the copy.</summary>
		public static XmlNode ImportNode(XmlNode node, XmlDocument document, XmlNode parent)
		{
			return parent.AppendChild(document.ImportNode(node, true));
		}

		/// <summary>Replaces the target document's content with a copy of the source document.</summary>
		public static void CopyXmlDocument(XmlDocument target, XmlDocument source)
		{
			target.LoadXml(source.OuterXml);
		}

		/// <summary>The text with the five XML special characters escaped; null stays null.</summary>
		public static string EscapeXml(this string value)
		{
			return SecurityElement.Escape(value);
		}
	}
}
