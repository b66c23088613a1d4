/*
 * Builds Innovator "get" queries, applies them, and turns the results into plain lists,
 * dictionaries or card ids for graph navigation. Every method builds fresh request items from the
 * one shared Innovator, so the methods can be called in any order. Both GetItems overloads throw
 * InnovatorServerException on a server error, except one whose code is "0". GetViewCard finds its
 * card through ResolveViewCardId, which tries four lookups in turn: the node's own card, the graph
 * view's default card, the item type's system default card, and finally the system default card
 * for the ItemType item type itself.
 */
using Aras.IOM;
using Aras.Server.Core;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Aras.Server.GraphNavigation;

internal class DataAccessLayer : IDataAccessLayer
{
	/// <summary>
	/// Factory for every request item; it is the only state this class holds.
	/// </summary>
	private readonly Innovator _innovator;

	public DataAccessLayer(Innovator innovator)
	{
		_innovator = innovator;
	}

	public IReadOnlyCollection<Item> GetItems(string itemType, string idList, IEnumerable<string> properties, IEnumerable<string> relationships)
	{
		// A null or empty list falls back to selecting just id, so the select attribute is never
		// empty.
		if (properties == null || !properties.Any())
		{
			properties = new[] { "id" };
		}

		// Null becomes empty, so the loop below adds no nested queries.
		if (relationships == null)
		{
			relationships = Array.Empty<string>();
		}

		Item getItemsCtxItem = _innovator.newItem(itemType, "get");

		getItemsCtxItem.setAttribute("idlist", idList);
		getItemsCtxItem.setAttribute("select", string.Join(",", properties));

		// Each name adds a nested get that selects only id, so related rows come back in the same
		// round trip.
		foreach (string relationship in relationships)
		{
			Item childRelationshipItem = _innovator.newItem(relationship, "get");
			childRelationshipItem.setAttribute("select", $"id");
			getItemsCtxItem.addRelationship(childRelationshipItem);
		}

		getItemsCtxItem = getItemsCtxItem.apply();

		// An error whose code is "0" is not thrown. It falls through to the count below.
		if (getItemsCtxItem.isError() && getItemsCtxItem.getErrorCode() != "0")
		{
			throw new InnovatorServerException(getItemsCtxItem.getErrorString());
		}

		int itemCount = getItemsCtxItem.getItemCount();

		// A negative count, as an error result can give, is clamped to 0. Otherwise the List
		// constructor would throw on a negative capacity.
		if (itemCount < 0)
		{
			itemCount = 0;
		}

		var items = new List<Item>(itemCount);

		for (int i = 0; i < itemCount; i++)
		{
			items.Add(getItemsCtxItem.getItemByIndex(i));
		}

		return items;
	}

	public IReadOnlyCollection<Item> GetItems(Item queryDefinitionItem)
	{
		// This changes the action on the caller's own item, so the caller must not reuse it
		// expecting its old action.
		queryDefinitionItem.setAction("qry_ExecuteQueryDefinition");
		Item queryResult = queryDefinitionItem.apply();

		if (queryResult.isError() && queryResult.getErrorCode() != "0")
		{
			throw new InnovatorServerException(queryResult.getErrorString());
		}

		int itemCount = queryResult.getItemCount();

		if (itemCount < 0)
		{
			itemCount = 0;
		}

		var items = new List<Item>(itemCount);

		for (int i = 0; i < itemCount; i++)
		{
			items.Add(queryResult.getItemByIndex(i));
		}

		return items;
	}

	/// <summary>
	/// Returns the keyed_name attribute of each RelationshipType row's id under the ItemType with
	/// this name. Rows where it is empty are skipped.
	/// </summary>
	public IReadOnlyCollection<string> GetItemTypeRelationships(string itemType)
	{
		Item itemTypeItem = _innovator.newItem("ItemType", "get");
		itemTypeItem.setAttribute("select", "id");
		itemTypeItem.setProperty("name", itemType);

		Item relationshipTypeRelationshipItem = _innovator.newItem("RelationshipType", "get");
		relationshipTypeRelationshipItem.setAttribute("select", "related_id");

		itemTypeItem.addRelationship(relationshipTypeRelationshipItem);
		// The request variable is reused to hold the RelationshipType rows taken from the applied
		// result.
		relationshipTypeRelationshipItem = itemTypeItem.apply().getRelationships("RelationshipType");

		var result = new List<string>();

		for (int i = 0; i < relationshipTypeRelationshipItem.getItemCount(); i++)
		{
			string relatedKName = relationshipTypeRelationshipItem.getItemByIndex(i).getPropertyAttribute("id", "keyed_name");

			if (!string.IsNullOrEmpty(relatedKName))
			{
				result.Add(relatedKName);
			}
		}

		return result;
	}

	/// <summary>
	/// Maps each Property of data_type "item" to the keyed name of its data_source. isCriteria "0"
	/// keeps the nested get from filtering the parent ItemType.
	/// </summary>
	public Dictionary<string, string> GetItemTypeProperties(string itemType)
	{
		Item itemTypeItem = _innovator.newItem("ItemType", "get");
		itemTypeItem.setAttribute("select", "id");
		itemTypeItem.setProperty("name", itemType);

		Item propertyItem = _innovator.newItem("Property", "get");
		propertyItem.setAttribute("select", "name,data_source");
		propertyItem.setProperty("data_type", "item");
		propertyItem.setAttribute("isCriteria", "0");

		itemTypeItem.addRelationship(propertyItem);
		propertyItem = itemTypeItem.apply().getRelationships("Property");

		var result = new Dictionary<string, string>();

		for (int i = 0; i < propertyItem.getItemCount(); i++)
		{
			Item property = propertyItem.getItemByIndex(i);
			string name = property.getProperty("name");

			string itemTypeKName = property.getPropertyAttribute("data_source", "keyed_name");

			// An indexer write, so a repeated name overwrites the earlier entry instead of
			// throwing.
			result[name] = itemTypeKName;
		}

		return result;
	}

	/// <summary>
	/// Fetches graph view definitions that either link to itemTypeId or have no item-type links at
	/// all. It then drops any whose query definition starts from a different item type.
	/// </summary>
	public Item GetValidGraphViewDefinitions(string itemTypeId)
	{
		Item gvdCtxItem = _innovator.newItem("gn_GraphViewDefinition", "get");
		gvdCtxItem.setAttribute("select", $"id,name,auto_expand_levels,description,query_definition_id");

		// The OR branch matches a link to itemTypeId. The NOT branch below matches definitions
		// with no gn_GraphViewItemType rows at all.
		Item orItem = gvdCtxItem.newOR();

		Item relatedItem = _innovator.newItem("gn_GraphViewItemType", "get");
		relatedItem.setAttribute("select", "related_id(id)");
		relatedItem.setProperty("related_id", itemTypeId);
	
		orItem.setPropertyItem("Relationships", relatedItem);

		Item notItem = orItem.newNOT();

		Item unrelatedItem = _innovator.newItem("gn_GraphViewItemType", "get");
		unrelatedItem.setAttribute("select", "id");
		unrelatedItem.setPropertyCondition("id", "is not null");

		notItem.setPropertyItem("Relationships", unrelatedItem);

		Item queryItem = _innovator.newItem("qry_QueryItem", "get");
		queryItem.setAttribute("select", $"ref_id,item_type,alias");

		Item queryReference = _innovator.newItem("qry_QueryReference", "get");
		queryReference.setAttribute("select", $"ref_id,parent_ref_id,child_ref_id,filter_xml");

		// The query definition comes back nested, with its query items and references, so
		// ParsedQueryDefinition can find the root without another request.
		Item qryDefinitionItem = _innovator.newItem("qry_QueryDefinition", "get");
		qryDefinitionItem.setAttribute("select", "name");
		qryDefinitionItem.addRelationship(queryItem);
		qryDefinitionItem.addRelationship(queryReference);

		gvdCtxItem.setPropertyItem("query_definition_id", qryDefinitionItem);

		gvdCtxItem = gvdCtxItem.apply();

		for (int i = 0; i < gvdCtxItem.getItemCount(); i++)
		{
			Item gvdImpl = gvdCtxItem.getItemByIndex(i);
			qryDefinitionItem = gvdImpl.getPropertyItem("query_definition_id");

			if (qryDefinitionItem != null)
			{
				var parsedQueryDefinition = new ParsedQueryDefinition(qryDefinitionItem);
				string? rootQueryItemId = parsedQueryDefinition.RootQueryReference.ChildQueryItem.ItemTypeId;
				if (rootQueryItemId != itemTypeId)
				{
					// Example: with 3 results where index 1 mismatches, it is removed and i drops
					// back to 0, so the next pass reads the former index 2 at index 1. If a single
					// result mismatches, an empty result is returned instead.
					if (gvdCtxItem.getItemCount() > 1)
					{
						gvdCtxItem.removeItem(gvdImpl);
						i--;
					}
					else
					{
						return _innovator.newResult(string.Empty);
					}
				}
			}

			// The nested query definition is stripped, so callers see only the definition's own
			// selected fields.
			gvdImpl.removeProperty("query_definition_id");
		}

		return gvdCtxItem;
	}

	public Item GetViewCard(string graphViewDefinitionId, string itemTypeId)
	{
		string? viewCardId = ResolveViewCardId(graphViewDefinitionId, itemTypeId);

		// Returns null when none of the four lookups yields an id.
		if (!string.IsNullOrEmpty(viewCardId))
		{
			Item viewCardItem = _innovator.newItem("gn_ViewCard", "get");
			viewCardItem.setAttribute("select", "name,description,template_definition");
			viewCardItem.setID(viewCardId);
			return viewCardItem.apply();
		}

		return null;
	}

	/// <summary>
	/// Each lookup runs only while the id is still null or empty, so the first non-empty one wins.
	/// </summary>
	public string ResolveViewCardId(string graphViewDefinitionId, string itemTypeId)
	{
		string? viewCardId = GetGraphViewNodeCardId(graphViewDefinitionId, itemTypeId);

		if (string.IsNullOrEmpty(viewCardId))
		{
			viewCardId = GetGVDDefaultCardId(graphViewDefinitionId, itemTypeId);
		}

		if (string.IsNullOrEmpty(viewCardId))
		{
			viewCardId = GetSystemDefaultCardId(itemTypeId);
		}

		if (string.IsNullOrEmpty(viewCardId))
		{
			viewCardId = GetItemTypeSystemDefaultCardId();
		}
		
		return viewCardId;
	}

	/// <summary>
	/// Finds the graph view node of this definition whose node type is itemTypeId. Its view
	/// template's related_id is the card id.
	/// </summary>
	public string? GetGraphViewNodeCardId(string graphViewDefinitionId, string itemTypeId)
	{
		Item viewTemplate = _innovator.newItem("gn_NodeViewTemplate", "get");
		viewTemplate.setAttribute("select", $"related_id");
		// related_expand "0" keeps related_id as plain id text, so the XPath's InnerXml below is
		// the id itself.
		viewTemplate.setAttribute("related_expand", "0");
		viewTemplate.setAttribute("maxRecords", "1");

		Item viewDefinitionItem = _innovator.newItem("gn_NodeViewDefinition", "get");
		viewDefinitionItem.setAttribute("select", $"id");
		viewDefinitionItem.addRelationship(viewTemplate);

		Item nodeTypeItem = _innovator.newItem("gn_NodeType", "get");
		nodeTypeItem.setAttribute("select", $"itemtype_id");
		nodeTypeItem.setProperty("itemtype_id", itemTypeId);

		Item queryItem = _innovator.newItem("gn_GraphViewNode", "get");
		queryItem.setAttribute("select", $"source_id,node_view_id");
		queryItem.setProperty("source_id", graphViewDefinitionId);
		queryItem.setPropertyItem("node_view_id", viewDefinitionItem);
		queryItem.setPropertyItem("node_type_id", nodeTypeItem);

		Item query = queryItem.apply();
		// Null when the result lacks this path, as when nothing matched.
		return query.dom.SelectSingleNode(Item.XPathResultItem + "/node_view_id/Item/Relationships/Item/related_id")?.InnerXml;
	}

	/// <summary>
	/// The graph view's default card for this item type, limited to one record.
	/// </summary>
	private string? GetGVDDefaultCardId(string graphViewDefinitionId, string itemTypeId)
	{
		Item gvdDefaultCardItem = _innovator.newItem("gn_GVDefaultCard", "get");
		gvdDefaultCardItem.setAttribute("select", "source_id,itemtype_id,related_id");
		gvdDefaultCardItem.setAttribute("related_expand", "0");
		gvdDefaultCardItem.setAttribute("maxRecords", "1");
		gvdDefaultCardItem.setProperty("source_id", graphViewDefinitionId);
		gvdDefaultCardItem.setProperty("itemtype_id", itemTypeId);
		var gvdDefaultCardItemResult = gvdDefaultCardItem.apply();
		return gvdDefaultCardItemResult.dom.SelectSingleNode(Item.XPathResultItem + "/related_id")?.InnerXml;
	}

	private string? GetSystemDefaultCardId(string itemTypeId)
	{
		var sysDefaultCardItem = _innovator.newItem("gn_SystemDefaultCard", "get");
		sysDefaultCardItem.setAttribute("select", "itemtype_id,view_card_id,poly_type_rank");
		sysDefaultCardItem.setAttribute("maxRecords", "1");
		// Sorting by poly_type_rank with one record keeps the lowest-ranked match.
		sysDefaultCardItem.setAttribute("orderBy", "poly_type_rank");
		sysDefaultCardItem.setProperty("itemtype_id", itemTypeId);
		var sysDefaultCardItemResult = sysDefaultCardItem.apply();
		return sysDefaultCardItemResult.dom.SelectSingleNode(Item.XPathResultItem + "/view_card_id")?.InnerXml;
	}
	
	/// <summary>
	/// Last fallback: looks up the ItemType item type by name and reuses the system-default lookup
	/// with its id.
	/// </summary>
	private string? GetItemTypeSystemDefaultCardId()
	{
		//get ItemType
		var itemTypeItem = _innovator.newItem("ItemType", "get");
		itemTypeItem.setProperty("name", "ItemType");
		itemTypeItem = itemTypeItem.apply();
	
		return GetSystemDefaultCardId(itemTypeItem.getID());
	}
}
