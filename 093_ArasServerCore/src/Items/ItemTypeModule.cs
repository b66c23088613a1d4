/*
 * Adds a new relationship item, with action "add" and a fresh id, under a source item's
 * Relationships element in the same AML document. The relationship name is checked against the
 * cached relationship types first. An unknown name is reported through errorDom and thrown as an
 * InnovatorServerException.
 */
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>Builds relationship AML from the cached relationship types.</summary>
	public class ItemTypeModule : IItemTypeModule
	{
		private readonly ICacheRelationshipType _cacheRelationshipType;
		private readonly IGuidModule _guid;
		private readonly IErrorLookup _errorLookup;

		public ItemTypeModule(ICacheRelationshipType cacheRelationshipType, IGuidModule guid, IErrorLookup errorLookup)
		{
			_cacheRelationshipType = cacheRelationshipType;
			_guid = guid;
			_errorLookup = errorLookup;
		}

		public XmlElement CreateNewRelationship(string relationshipName, XmlElement sourceItem, string relatedId, XmlDocument errorDom)
		{
			var relType = _cacheRelationshipType.TryGetRelTypeInfo(CriteriaForRelationshipType.Name, relationshipName);
			if (relType == null)
			{
				Soap.SetErrorMessage(errorDom, FaultCodes.Aras_GeneralServerFault, _errorLookup.Lookup("ItemTypeModule_RelationshipTypeNotFound", relationshipName), relationshipName);
				throw new InnovatorServerException(errorDom);
			}

			var doc = sourceItem.OwnerDocument;
			// Reuses the source item's Relationships element if it has one; otherwise it appends a
			// new one.
			var relationships = sourceItem.SelectSingleNode("Relationships") ?? sourceItem.AppendChild(doc.CreateElement("Relationships"));
			var relationship = (XmlElement)relationships.AppendChild(NewItem(doc, relationshipName));
			relationship.SetItemProperty("source_id", sourceItem.GetAttribute("id"));
			// A given related id is set as a plain property. Without one, a new related item of
			// the relationship type's related item type is nested under related_id. When the type
			// names no related item type, related_id is left out.
			if (!string.IsNullOrEmpty(relatedId))
			{
				relationship.SetItemProperty("related_id", relatedId);
			}
			else if (!string.IsNullOrEmpty(relType.RelatedItemTypeName))
			{
				relationship.AppendChild(doc.CreateElement("related_id")).AppendChild(NewItem(doc, relType.RelatedItemTypeName));
			}
			return relationship;
		}

		private XmlElement NewItem(XmlDocument doc, string type)
		{
			var item = doc.CreateElement("Item");
			item.SetAttribute("type", type);
			// Each created item gets a new id from the guid module.
			item.SetAttribute("id", _guid.NewId());
			item.SetAttribute("action", "add");
			return item;
		}
	}
}
