using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// Sets AML property values on Item elements.
	/// </summary>
	public static class XmlItem
	{
		/// <summary>Sets the text of the item's property element, creating it when it is missing.</summary>
		public static void SetItemProperty(this XmlElement item, string name, string value)
		{
			var property = item.SelectSingleNode(name) as XmlElement ?? (XmlElement)item.AppendChild(item.OwnerDocument.CreateElement(name));
			property.InnerText = value;
		}

		/// <summary>The item's id attribute; an item without one is refused.</summary>
		public static string GetNotEmptyId(this XmlElement item, IErrorLookup errorLookup)
		{
			string id = item.GetAttribute("id");
			return string.IsNullOrEmpty(id) ? throw new InnovatorServerException(errorLookup.Lookup("XmlItem_IdIsEmpty")) : id;
		}
	}
}
