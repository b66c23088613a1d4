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

		/// <summary>The text of the item's child element of that name, or an empty string.</summary>
		public static string GetNodeElement(XmlNode item, string name)
		{
			foreach (XmlNode child in item.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element && child.LocalName == name)
					return child.InnerText;
			}
			return string.Empty;
		}

		/// <summary>The text with the five XML special characters escaped; null stays null.</summary>
		public static string EscapeXml(this string value)
		{
			return SecurityElement.Escape(value);
		}
	}
}
