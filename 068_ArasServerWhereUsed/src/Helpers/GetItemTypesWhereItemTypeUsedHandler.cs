/*
 * Groups the properties that can reference a given item type by the item type that owns them. It
 * asks GetPropertiesByDataSource for properties whose data source is any of the type's possible
 * ids. It drops departure_id and destination_id of unidr_Relationship, and drops federated types
 * whose instance table does not exist. It then builds one ItemTypeForUsageCheck per owning type
 * name, holding its instance data, type id and property list.
 */
using System;
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;

using ActionAbstractions = Aras.Server.WhereUsed.Abstractions.Internal.Helpers;
using DataAccessAbstractions = Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;

namespace Aras.Server.WhereUsed.Helpers
{
    internal sealed class GetItemTypesWhereItemTypeUsedHandler
        : IActionHandler<ActionAbstractions.GetItemTypesWhereItemTypeUsed, Dictionary<string, ItemTypeForUsageCheck>>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IDatabase _db;

        public GetItemTypesWhereItemTypeUsedHandler(
            IActionProcessor _actionProcessor,
            IDatabase _db)
        {
            this._actionProcessor = _actionProcessor;
            this._db = _db;
        }

        public Dictionary<string, ItemTypeForUsageCheck> Invoke(ActionAbstractions.GetItemTypesWhereItemTypeUsed action)
        {
            ItemTypeInfo item = action.ItemType;
            IEnumerable<DataAccessAbstractions.DTO.PropByDataSourceInfo> propList = _actionProcessor
                .Process(new DataAccessAbstractions.GetPropertiesByDataSource(item.PossibleIDsInPropertyDataSource));
            Dictionary<string, ItemTypeForUsageCheck> itemTypes = new();

            foreach (DataAccessAbstractions.DTO.PropByDataSourceInfo prop in propList)
            {
                string itemTypeName = prop.ItemTypeName;
                string propName = prop.PropertyName;
                // Both names are matched ignoring case. Only these two properties are skipped;
                // other properties of unidr_Relationship still count.
                if (itemTypeName.Equals("unidr_Relationship", StringComparison.OrdinalIgnoreCase)
                    && (propName.Equals("departure_id", StringComparison.OrdinalIgnoreCase)
                        || propName.Equals("destination_id", StringComparison.OrdinalIgnoreCase))) { continue; }
                // The 'federated' check is ordinal. A federated type whose instance table exists
                // is kept, and non-federated types are kept without a table check.
                if (string.Equals("federated", prop.ImplementationType, StringComparison.Ordinal)
                    && !_db.InnDatabase.TableExists(prop.InstanceData)) { continue; }

                // The first property seen for a type creates its entry with that property's
                // instance data and type id. Later properties of the same type only add to its
                // Props list.
                if (!itemTypes.TryGetValue(itemTypeName, out ItemTypeForUsageCheck infos))
                {
                    infos = new ItemTypeForUsageCheck(prop.InstanceData, prop.ItemTypeId);
                    itemTypes.Add(itemTypeName, infos);
                }

                infos.Props.Add(new ItemPropertyForUsageCheck(prop.PropertyId, propName));
            }

            // An empty property list gives an empty dictionary.
            return itemTypes;
        }
    }
}
