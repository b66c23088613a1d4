/*
 * Finds where a List or Sequence item is used as a property data source, and yields the property
 * name, the owning type name and a container id for each use. Invoke is a lazy iterator: the type
 * check, the SQL building and the query run only when the caller starts enumerating. Ordinary
 * properties are joined to their ItemType. When extended properties are supported,
 * xPropertyDefinition rows are appended with UNION ALL, giving the literal type name
 * 'xPropertyDefinition' and the definition's own id as container.
 */
using System;
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints;

using static System.FormattableString;

namespace Aras.Server.Core
{
    internal sealed class GetItemTypesWhereListOrSequenceUsedHandler : IActionHandler<GetItemTypesWhereListOrSequenceUsed, IEnumerable<(string propName, string itemTypeName, string containerId)>>
    {
        private readonly IDatabase _db;
        private readonly IXProperties _xProperties;

        public GetItemTypesWhereListOrSequenceUsedHandler(
            IDatabase _db,
            IXProperties _xProperties)
        {
            this._db = _db;
            this._xProperties = _xProperties;
        }

        public IEnumerable<(string propName, string itemTypeName, string containerId)> Invoke(GetItemTypesWhereListOrSequenceUsed action)
        {
            string itemTypeName = action.ItemTypeName;
            string listOrSequenceId = action.Id;
            // The comparison is ordinal, so only the exact names 'Sequence' and 'List' pass. Any
            // other type name, including a different casing, yields an empty sequence.
            if (!string.Equals(itemTypeName, "Sequence", StringComparison.Ordinal)
                && !string.Equals(itemTypeName, "List", StringComparison.Ordinal))
            {
                yield break;
            }

            // The NOT IN list keeps the properties source_id, related_id, propertytype_id, id and
            // config_id out of the result. Table names come from GetTableName, while every value
            // is bound through a parameter.
            string sql = Invariant($@"
SELECT	p.[NAME] AS [PROP_NAME],
		i.[NAME] AS [ITEMTYPENAME],
		i.[ID]   AS [CONTAINER_ID]
FROM	{_db.InnDatabase.GetTableName("Property")} AS p,
		{_db.InnDatabase.GetTableName("ItemType")} AS i
WHERE	p.[DATA_SOURCE] = @id
		AND i.[ID] = p.[SOURCE_ID]
		AND p.[NAME] NOT IN (@name1, @name2, @name3, @name4, @name5)");
            if (_xProperties.IsXPropertiesSupported)
            {
                // UNION ALL keeps duplicate rows. The result columns take the first SELECT's
                // aliases, so CONTAINER_ID also labels xp.[ID] in these rows.
                sql += Invariant($@"
UNION ALL
SELECT	xp.[NAME] AS [XPROP_NAME],
		@xproperty_itemtype_name,
		xp.[ID]
FROM	{_db.InnDatabase.GetTableName("xPropertyDefinition")} AS xp
WHERE	xp.[DATA_SOURCE] = @id");
            }
            // @id is bound as an Item value holding the List or Sequence id. @name1 to @name5 fill
            // the NOT IN list in the same order.
            InnovatorDBCommandParameterCollection cmdParams = new InnovatorDBCommandParameterCollection
            {
                { "@id", InnovatorDataType.Item, listOrSequenceId },
                { "@name1", InnovatorDataType.String, "source_id" },
                { "@name2", InnovatorDataType.String, "related_id" },
                { "@name3", InnovatorDataType.String, "propertytype_id" },
                { "@name4", InnovatorDataType.String, "id" },
                { "@name5", InnovatorDataType.String, "config_id" },
                { "@xproperty_itemtype_name", InnovatorDataType.String, "xPropertyDefinition" },
            };
            IInnovatorDataSet rs = _db.InnDatabase.ExecuteSelectCommand(sql, cmdParams);
            while (!rs.Eof)
            {
                // Name and type name are read by column position, and the container id by its
                // alias. MoveNext follows the yield, so the data set only advances when the caller
                // asks for the next tuple.
                yield return ((string)rs[0], (string)rs[1], rs.GetValue<string>("CONTAINER_ID"));
                rs.MoveNext();
            }
        }
    }
}
