/*
 * Loads and caches the item-typed properties whose data source is one of the given item type ids,
 * each paired with the item type that owns it. GetInstance runs one SQL query and wraps the rows
 * in a read-only collection. GetKey builds the cache key for the same inputs. The cache dependency
 * attribute declares, through GetItemTypeDependencies, the item types the cached lists depend on.
 * Callers pass the same ids and flag to GetKey and GetInstance, so a key describes the list stored
 * under it.
 */
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess.DTO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Aras.Server.WhereUsed.Helpers.DataAccess.Cacheable
{
    [CacheDependency(CacheSegmentType.Square, typeof(PropByDataSourceList), nameof(PropByDataSourceList.GetItemTypeDependencies))]
    internal class PropByDataSourceList : ReadOnlyCollection<PropByDataSourceInfo>, ICacheable
    {
        /// <summary>
        /// Shared by the dependency region and the cache key, so every key built here belongs to
        /// the same region as the dependency list.
        /// </summary>
        private const string RegionId = "401D706457DD4C99A5897137E9E3A2C9";

        /// <summary>
        /// Private so instances come only from GetInstance; ReadOnlyCollection wraps the given list
        /// rather than copying it.
        /// </summary>
        private PropByDataSourceList(IList<PropByDataSourceInfo> list) : base(list) { }

        /// <summary>
        /// Names every item type whose rows feed the query: properties, item types, and the
        /// xProperty and classification link tables. This lets the cache attribute tie cached lists
        /// to any of them.
        /// </summary>
        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new string[] {
                "Property",
                "ItemType",
                "xPropertyDefinition",
                "ItemType_xPropertyDefinition",
                "xClass_xPropertyDefinition",
                "xClass",
                "xClassificationTree_ItemType",
                "xClassificationTree",
                }, RegionId);
        }

        internal static ArrayList GetKey(
            IList<string> allTypeIds,
            bool includeXProps)
        {
            // The key combines the operation name, the ids joined in caller order, the flag and
            // the region. The same ids in another order give a different key, e.g. [a,b] gives
            // "a,b" and [b,a] gives "b,a".
            ArrayList keyList = new ArrayList
            {
                nameof(GetPropertiesByDataSource),
                string.Join(',', allTypeIds),
                includeXProps,
                RegionId
            };
            return keyList;
        }

        internal static PropByDataSourceList GetInstance(
            IList<string> allTypeIds,
            bool includeXProps,
            Aras.Server.Core.IDatabase database,
            Aras.Server.Core.Abstractions.Internal.IErrorLookup errorLookup)
        {
            // One criteria object supplies the DATA_SOURCE filter. Its SqlClause is reused in each
            // SELECT below, while its parameters are added once to the collection.
            var criteria = new ItemCriteria(
                errorLookup,
                "p.[DATA_SOURCE]", allTypeIds);
            // The first branch returns plain properties of data type item whose owning item type
            // is not polymorphic. It skips the property names bound to @p1 to @p5.
            string propByDataSourcesSql = FormattableString.Invariant($@"
SELECT p.[NAME] AS [PROP_NAME], 
       p.[ID] AS [PROP_ID],
       i.[ID] AS [ITEMTYPE_ID],
       i.[NAME] AS [ITEMTYPENAME],
       i.[INSTANCE_DATA], 
       i.[IMPLEMENTATION_TYPE]
FROM   {database.InnDatabase.GetTableName("Property")} p INNER JOIN 
       {database.InnDatabase.GetTableName("ItemType")} i ON p.[SOURCE_ID] = i.[ID] 
WHERE  {criteria.SqlClause}
       AND p.[NAME] NOT IN (@p1, @p2, @p3, @p4, @p5) 
       AND i.[IMPLEMENTATION_TYPE] <> @polymorphic 
       AND p.[DATA_TYPE] = @item");
            // xProperty definitions are added only when requested. They reach an item type either
            // directly through ItemType_xPropertyDefinition or through the classes of a
            // classification tree linked to that item type. The final ORDER BY sorts the combined
            // rows by item type name, then property id.
            if (includeXProps)
            {
                propByDataSourcesSql += FormattableString.Invariant($@"
UNION ALL
SELECT p.[NAME] AS [PROP_NAME], 
       p.[ID] AS [PROP_ID],
       i.[ID] AS [ITEMTYPE_ID],
       i.[NAME] AS [ITEMTYPENAME],
       i.[INSTANCE_DATA], 
       i.[IMPLEMENTATION_TYPE]
FROM   {database.InnDatabase.GetTableName("xPropertyDefinition")} p INNER JOIN 
       {database.InnDatabase.GetTableName("ItemType_xPropertyDefinition")} i_p ON i_p.RELATED_ID = p.ID INNER JOIN 
       {database.InnDatabase.GetTableName("ItemType")} i ON i_p.SOURCE_ID = i.ID 
WHERE  {criteria.SqlClause}
UNION
SELECT p.[NAME] AS [PROP_NAME], 
       p.[ID] AS [PROP_ID],
       i.[ID] AS [ITEMTYPE_ID],
       i.[NAME] AS [ITEMTYPENAME],
       i.[INSTANCE_DATA], 
       i.[IMPLEMENTATION_TYPE]
FROM   {database.InnDatabase.GetTableName("xPropertyDefinition")} p INNER JOIN 
       {database.InnDatabase.GetTableName("XCLASS_XPROPERTYDEFINITION")} xc_p ON xc_p.RELATED_ID = p.ID INNER JOIN 
       {database.InnDatabase.GetTableName("XClass")} xc ON xc.ID = xc_p.SOURCE_ID INNER JOIN 
       {database.InnDatabase.GetTableName("xClassificationTree")} xt ON xt.ID = xc.SOURCE_ID INNER JOIN 
       {database.InnDatabase.GetTableName("xClassificationTree_ItemType")} xt_i ON xt_i.SOURCE_ID = xt.ID INNER JOIN 
       {database.InnDatabase.GetTableName("ItemType")} i ON xt_i.RELATED_ID = i.ID 
WHERE  {criteria.SqlClause}
ORDER BY i.[NAME], p.[ID]");
            }

            // Parameter names must match the placeholders in the SQL text above; @polymorphic,
            // @item and the @p names are bound even when only the first SELECT is used.
            var queryParams = new InnovatorDBCommandParameterCollection();
            queryParams.Add(criteria);
            queryParams.Add("@polymorphic", InnovatorDataType.Text, "polymorphic");
            queryParams.Add("@p1", InnovatorDataType.Text, "source_id");
            queryParams.Add("@p2", InnovatorDataType.Text, "id");
            queryParams.Add("@p3", InnovatorDataType.Text, "config_id");
            queryParams.Add("@p4", InnovatorDataType.Text, "related_id");
            queryParams.Add("@p5", InnovatorDataType.Text, "propertytype_id");
            queryParams.Add("@item", InnovatorDataType.Text, "item");

            var rs = database.InnDatabase.ExecuteSelectCommand(propByDataSourcesSql, queryParams);
            // Each row is cast column by column into one PropByDataSourceInfo. ToList materializes
            // all rows before they are wrapped in the collection.
            return new PropByDataSourceList(rs.Enumerate()
                .Select(rs => new PropByDataSourceInfo(
                    ((string)rs["PROP_NAME"]),
                    ((string)rs["PROP_ID"]),
                    ((string)rs["ITEMTYPENAME"]),
                    ((string)rs["ITEMTYPE_ID"]),
                    ((string)rs["IMPLEMENTATION_TYPE"]),
                    ((string)rs["INSTANCE_DATA"]))
                ).ToList()
            );
        }

        /// <summary>
        /// Returns no item ids, so no single item is reported as a dependency beyond the item type
        /// region declared on the class.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => Array.Empty<string>();
    }
}
