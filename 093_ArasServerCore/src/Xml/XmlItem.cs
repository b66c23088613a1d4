using System;
using System.Collections.Generic;
using System.Linq;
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
		public static XmlElement SetItemProperty(this XmlElement item, string name, string value)
		{
			var property = item.SelectSingleNode(name) as XmlElement ?? (XmlElement)item.AppendChild(item.OwnerDocument.CreateElement(name));
			property.InnerText = value;
			return property;
		}

		/// <summary>Sets the property to null (is_null="1", no value), or clears that mark when isNull is false.</summary>
		public static XmlElement SetItemPropertyNull(this XmlElement item, string name, bool isNull)
		{
			var property = item.SetItemProperty(name, string.Empty);
			if (isNull)
				property.SetAttribute("is_null", "1");
			else
				property.RemoveAttribute("is_null");
			return property;
		}

		/// <summary>Sets the item's property element to hold the given Item, creating the property when it is missing.</summary>
		public static XmlElement SetItemProperty(this XmlElement item, string name, XmlElement value)
		{
			var property = item.SelectSingleNode(name) as XmlElement ?? (XmlElement)item.AppendChild(item.OwnerDocument.CreateElement(name));
			property.RemoveAll();
			property.AppendChild(item.OwnerDocument.ImportNode(value, true));
			return property;
		}

		/// <summary>The attribute of the item's property element; null when the item has no such property.</summary>
		public static string GetItemPropertyAttribute(XmlElement item, string name, string attribute) =>
			(item.SelectSingleNode(name) as XmlElement)?.GetAttribute(attribute);

		/// <summary>The text of the item's property element (or of the node a path from the item names), or null when it has none.</summary>
		public static string GetItemProperty(XmlElement item, string name) => name.StartsWith('/') ? item.SelectSingleNode(name)?.InnerText : AmlXml.GetItemProperty(item, name);

		public static string GetItemProperty(XmlNode item, string name) => AmlXml.GetItemProperty(item, name);

		/// <summary>Removes the item's property elements of that name.</summary>
		public static void RemoveItemProperty(this XmlElement item, string name) => RemovePropertyFromItems([item], name);

		/// <summary>
		/// The item's value of the property: for a multilingual property, its value in the session's
		/// language when the item holds one, else the plain property's text.
		/// </summary>
		public static string GetPropertyValue(PropertyInfo property, XmlElement item, ISessionI18nContext i18nContext)
		{
			if (property.DataType == InnovatorDataType.MultilingualString && i18nContext != null)
			{
				var ns = new XmlNamespaceManager(item.OwnerDocument.NameTable);
				ns.AddNamespace("i18n", PropertyInfo.I18nNamespace);
				if (item.SelectSingleNode("i18n:" + property.Name + "[@xml:lang='" + i18nContext.GetLanguageCode() + "']", ns) is XmlElement translated)
					return translated.InnerText;
			}
			return AmlXml.GetItemProperty(item, property.Name);
		}

		/// <summary>
		/// Appends a new Item of the type with a fresh id to doc (as its root when doc is empty). The
		/// item holds no property values yet.
		/// </summary>
		public static XmlElement CreateNewItem(XmlDocument doc, ItemTypeInfo itemType, PropertiesList properties, IGuidModule guid)
		{
			var item = doc.CreateElement("Item");
			item.SetAttribute("type", itemType.Name);
			item.SetAttribute("typeId", itemType.Id);
			item.SetAttribute("id", guid.NewId());
			item.SetAttribute("isNew", "1");
			return (XmlElement)((XmlNode)doc.DocumentElement ?? doc).AppendChild(item);
		}

		/// <summary>The item's id attribute; an item without one is refused.</summary>
		public static string GetNotEmptyId(this XmlElement item, IErrorLookup errorLookup)
		{
			string id = item.GetAttribute("id");
			return string.IsNullOrEmpty(id) ? throw new InnovatorServerException(errorLookup.Lookup("XmlItem_IdIsEmpty")) : id;
		}

		/// <summary>Every Item element of the document, at any depth, whose action is actionName (any case).</summary>
		public static List<XmlElement> GetItemsWithAction(XmlDocument document, string actionName)
		{
			return document.GetElementsByTagName("Item").OfType<XmlElement>()
				.Where(item => string.Equals(item.GetAttribute("action"), actionName, StringComparison.OrdinalIgnoreCase))
				.ToList();
		}

		/// <summary>Removes the property element of that name from each item.</summary>
		public static void RemovePropertyFromItems(IEnumerable<XmlElement> items, string propertyName)
		{
			foreach (XmlElement item in items)
			{
				foreach (XmlElement property in item.ChildNodes.OfType<XmlElement>().Where(p => p.LocalName == propertyName).ToList())
					item.RemoveChild(property);
			}
		}

		/// <summary>True when the item has a property element of that name.</summary>
		public static bool ItemPropertyExists(this XmlElement item, string propertyName)
		{
			return item.ChildNodes.OfType<XmlElement>().Any(p => p.LocalName == propertyName);
		}

		/// <summary>True when the property is missing, marked is_null="1" or empty.</summary>
		public static bool IsItemPropertyNull(this XmlElement item, string propertyName)
		{
			XmlElement property = item.ChildNodes.OfType<XmlElement>().FirstOrDefault(p => p.LocalName == propertyName);
			return property == null || property.GetAttribute("is_null") == "1" || !property.HasChildNodes;
		}
	}
}
