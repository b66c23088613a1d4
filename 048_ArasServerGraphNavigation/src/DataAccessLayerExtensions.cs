/*
 * Adds a GetItems shortcut that selects id and keyed_name and fetches no relationships.
 */
using System.Collections.Generic;
using Aras.IOM;

namespace Aras.Server.GraphNavigation;

internal static class DataAccessLayerExtensions
{
	public static IReadOnlyCollection<Item> GetItems(this IDataAccessLayer dataAccessLayer, string itemType, string idList)
	{ 
		return dataAccessLayer.GetItems(itemType, idList, new[] { "id", "keyed_name" }, new string[0] ); 
	}
}
