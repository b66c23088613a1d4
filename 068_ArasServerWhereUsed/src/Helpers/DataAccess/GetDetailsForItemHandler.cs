/*
 * Loads one item row by id and returns it as an ItemObject. The object holds the listed properties
 * plus id and keyed_name, all as strings. The query is built with SelectQueryBuilder over the item
 * type's instance table. Plain properties are selected by name. Extended properties are selected
 * through a CASE on their $IS_DEFINED column and need a join to their storage table. Each storage
 * table is joined at most once, tracked by a set. After the single query runs, values are copied
 * from the current row into the ItemObject by property name.
 */
using System.Collections.Generic;
using System.Linq;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Abstractions.Internal.ObjectModel;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;

namespace Aras.Server.WhereUsed.Helpers.DataAccess
{
    internal sealed class GetDetailsForItemHandler
        : IActionHandler<GetDetailsForItem, ItemObject>
    {
        private readonly IDatabase _db;
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheXProperties _cacheXProperties;

        public GetDetailsForItemHandler(
            IDatabase db,
            IErrorLookup errorLookup,
            ICacheXProperties cacheXProperties)
        {
            _db = db;
            _errorLookup = errorLookup;
            _cacheXProperties = cacheXProperties;
        }

        public ItemObject Invoke(GetDetailsForItem action)
        {
            ItemTypeForUsageCheck itemType = action.ItemType;
            string itemId = action.ItemId;
            IList<ItemPropertyForUsageCheck> props = itemType.Props;
            // Storage tables already joined, so several extended properties stored in one table
            // add only one join clause.
            HashSet<string> xPropTables = new HashSet<string>();

            InnovatorDBCommandParameterCollection cmdParams = new InnovatorDBCommandParameterCollection();
            cmdParams.Add("@id", InnovatorDataType.Item, itemId);
            // @itemtype_id is not used in this method's own WHERE clause. It is referenced by name
            // by the extended-property join clause built below.
            cmdParams.Add("@itemtype_id", InnovatorDataType.Item, itemType.ItemTypeId);
            string tableFullName = _db.InnDatabase.GetTableName(itemType.InstanceData);
            SelectQueryBuilder requestBuilder = new SelectQueryBuilder(_errorLookup);
            requestBuilder.AddSelect(tableFullName + ".id");
            requestBuilder.AddSelect("keyed_name");
            requestBuilder.AddFrom(tableFullName);
            requestBuilder.AddWhere(tableFullName + ".id = @id");
            ItemObject result = new ItemObject();

            for (int i = 0; i < props.Count; ++i)
            {
                // Each listed property is defined on the result before the query runs, so the
                // Property<string> lookups after it can find every name.
                IPropertyDefinition propDef = new PropertyDefinition<string>(props[i].Name, true);
                result.DefineProperty(propDef);
                if (XProperties.IsXPropertyName(props[i].Name))
                {
                    // For property P, the value is returned only when column P$IS_DEFINED is
                    // greater than zero; otherwise the column yields NULL. The result column keeps
                    // the name P, which the copy loop below reads.
                    requestBuilder.AddSelect($@"
{_db.InnDatabase.QuoteName(props[i].Name)} = CASE
	WHEN {_db.InnDatabase.QuoteName(props[i].Name + "$IS_DEFINED")} > 0
		THEN {_db.InnDatabase.QuoteName(props[i].Name)}
	ELSE NULL
END");
                    // Looks up the definition by the property's id and takes the first returned
                    // entry to find its storage table.
                    PropertyInfo info = _cacheXProperties.GetXProperties(new string[] { props[i].Id }).Values.First();
                    if (!xPropTables.Contains(info.StorageTable))
                    {
                        // The joined table is aliased as the instance data name, an underscore and
                        // the storage table name. The clause goes in as an extra FROM entry.
                        string xPropJoin = XProperties.GetXPropertyValuesJoinClause
                            (itemType.InstanceData,
                            itemType.InstanceData + "_" + info.StorageTable,
                            info.StorageTable,
                            (SecuredFunctionParameters)null,
                            true,
                            "@itemtype_id",
                            _db.InnDatabase);
                        requestBuilder.AddFrom(xPropJoin);
                        xPropTables.Add(info.StorageTable);
                    }
                }
                else
                {
                    requestBuilder.AddSelect(props[i].Name);
                }
            }
            // Only the current row is read. The WHERE clause filters on the instance table's id,
            // so that row belongs to itemId.
            IInnovatorDataSet rs = _db.InnDatabase.ExecuteSelectCommand(requestBuilder.GetResult(), cmdParams);
            for (int i = 0; i < props.Count; ++i)
            {
                // Each value is read by the same name it was defined and selected under, including
                // extended properties through their CASE alias.
                result.Property<string>(props[i].Name).Value = (string)rs[props[i].Name, null];
            }
            // id and keyed_name are added after the listed properties and filled from the two
            // columns selected first.
            IPropertyDefinition idDefinition = new PropertyDefinition<string>("id", true);
            result.DefineProperty(idDefinition);
            result.Property<string>("id").Value = (string)rs["id", null];
            IPropertyDefinition keyedNameDefinition = new PropertyDefinition<string>("keyed_name", true);
            result.DefineProperty(keyedNameDefinition);
            result.Property<string>("keyed_name").Value = (string)rs["keyed_name", null];
            return result;
        }
    }
}
