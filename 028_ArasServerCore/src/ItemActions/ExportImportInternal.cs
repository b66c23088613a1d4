using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// Copies an item as new: the item the request names by its type and id, read with its
	/// relationships (three levels deep), is added under new ids, without the system properties the
	/// server keeps; the items its properties and relationships point at are not copied. The answer
	/// is the saved copy, or the fault of the read or the add.
	/// </summary>
	internal sealed class ExportImportInternal : IExportImport
	{
		private static readonly HashSet<string> ServerProperties = new(StringComparer.OrdinalIgnoreCase)
		{
			"id", "config_id", "keyed_name", "created_on", "created_by_id", "modified_on", "modified_by_id", "locked_by_id", "is_current", "generation",
			"new_version", "is_released", "major_rev", "minor_rev", "current_state", "state", "itemtype", "source_id", "release_date", "effective_date", "superseded_date",
		};

		private readonly IGetItem _getItem;
		private readonly IAddItem _addItem;
		private readonly IErrorLookup _errorLookup;

		public ExportImportInternal(IGetItem getItem, IAddItem addItem, IErrorLookup errorLookup)
		{
			_getItem = getItem;
			_addItem = addItem;
			_errorLookup = errorLookup;
		}

		public void CopyItem2Internal(XmlDocument inDom, XmlDocument outDom)
		{
			XmlElement request = inDom.GetNotNullRequestItem(_errorLookup);
			var get = BaseXml.CreateNewXMLDocument("<Item action='get' levels='3'/>");
			get.DocumentElement.SetAttribute("type", request.GetAttribute("type"));
			get.DocumentElement.SetAttribute("id", request.GetAttribute("id"));
			var read = BaseXml.CreateNewXMLDocument();
			_getItem.GetItem(get, read);
			if (Soap.HasAnyFault(read))
			{
				BaseXml.CopyXmlDocument(outDom, read);
				return;
			}

			var copy = BaseXml.CreateNewXMLDocument();
			copy.AppendChild(copy.ImportNode(Soap.GetResultNodeFromResponse(read).SelectSingleNode("Item"), true));
			AsNew(copy.DocumentElement);
			_addItem.AddItem(copy, outDom);
		}

		/// <summary>Makes the item an add of itself and of its relationships; an item property keeps the id of its item.</summary>
		private static void AsNew(XmlElement item)
		{
			item.RemoveAttribute("id");
			item.SetAttribute("action", "add");
			foreach (XmlElement property in item.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName != "Relationships").ToList())
			{
				if (ServerProperties.Contains(property.LocalName))
				{
					item.RemoveChild(property);
				}
				else if (property.SelectSingleNode("Item") is XmlElement nested)
				{
					property.InnerText = nested.GetAttribute("id");
				}
			}

			foreach (XmlElement relationship in item.SelectNodes("Relationships/Item").Cast<XmlElement>())
			{
				AsNew(relationship);
			}
		}
	}
}
