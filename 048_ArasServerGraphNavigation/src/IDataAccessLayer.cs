/*
 * Contract for graph-navigation data reads: fetching items by id list or query definition,
 * inspecting an item type's relationships and item properties, and finding graph view definitions
 * and node card ids.
 */
using Aras.IOM;
using System.Collections.Generic;

namespace Aras.Server.GraphNavigation;

internal interface IDataAccessLayer
{
	IReadOnlyCollection<Item> GetItems(
		string itemType,
		string idList,
		IEnumerable<string>? properties,
		IEnumerable<string>? relationships);

	IReadOnlyCollection<Item> GetItems(Item queryDefinitionItem);

	IReadOnlyCollection<string> GetItemTypeRelationships(string itemType);

	Dictionary<string, string> GetItemTypeProperties(string itemType);

	Item GetValidGraphViewDefinitions(string itemType);

	string? GetGraphViewNodeCardId(string graphViewDefinitionId, string itemTypeId);
}
