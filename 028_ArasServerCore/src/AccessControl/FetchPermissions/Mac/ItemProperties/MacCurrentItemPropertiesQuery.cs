/*
 * Reads the current values of selected properties for a set of items straight from the item type's
 * table and returns them keyed by item id, then by property name. The context supplies the item
 * type, the ids, and a map from property name to the type each value is read as. Ask builds the
 * SELECT text and ExecuteQuery runs it and shapes the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.AccessControl.Mandatory.Extensions;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemProperties;

internal class MacCurrentItemPropertiesQuery : IQuery<MacCurrentItemPropertiesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>
{
    private readonly IDatabase _database;
    /// <summary>
    /// The id column is aliased to this name so it stays distinct from any requested property
    /// column, including one named ID.
    /// </summary>
    private const string EscapedIdAliasName = "$ID";

    public MacCurrentItemPropertiesQuery(IDatabase database)
    {
        _database = database;
    }

    /// <summary>
    /// Reads the requested columns of the item type's table for the given ids.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> Ask(MacCurrentItemPropertiesQueryContext context)
    {
        var columns = context.CurrentItemProperties.Keys.Select(name => $", [{name}]");
        // For properties name and state this yields SELECT [ID] AS [$ID], [name], [state] FROM the
        // table, filtered to the listed ids.
        var sql = $"SELECT [ID] AS [{EscapedIdAliasName}]{string.Concat(columns)} FROM {_database.InnDatabase.GetTableName(context.ItemType)} " +
            "WHERE [ID] IN (SELECT id FROM GenerateTableOfIDs(@itemIds))";

        return ExecuteQuery(sql, context.CurrentItemProperties, context.IdList);
    }

    private Dictionary<string, IReadOnlyDictionary<string, object>> ExecuteQuery(string sql, IReadOnlyDictionary<string, Type> currentItemProperties, IEnumerable<string> idList)
    {
        var res = new Dictionary<string, IReadOnlyDictionary<string, object>>();
        var parameters = new InnovatorDBCommandParameterCollection()
            {
                { "@itemIds", InnovatorDataType.String, string.Join(",", idList.ToList()) },
            };

        foreach (var ids in _database.InnDatabase.ExecuteSelectCommand(sql, parameters).Enumerate())
        {
            var itemId = ids.GetValue<string>(EscapedIdAliasName);
            // If one id comes back in several rows, only its first row is kept.
            if (res.ContainsKey(itemId)) continue;

            var propertyValues = new Dictionary<string, object>(currentItemProperties.Count);

            foreach (var oldItem in currentItemProperties)
            {
                var propName = oldItem.Key;
                var type = oldItem.Value;

                // Each value is read as the type the context maps to that property.
                var propValue = ids.GetValueOfType(propName, type);
                propertyValues.Add(propName, propValue);
            }

            res.Add(itemId, propertyValues);
        }

        return res;
    }
}
