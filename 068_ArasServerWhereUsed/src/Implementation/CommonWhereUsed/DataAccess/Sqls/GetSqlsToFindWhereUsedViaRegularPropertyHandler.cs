/*
 * Builds one SELECT per table holding properties that can point at the root item. Each SELECT
 * returns source_id, source_type and use_asterics rows for GetItemsWhereItemUsedHandler. The
 * properties come from GetPropertiesByDataSource for the type's possible ids, minus X properties,
 * which are handled separately. Properties that share a table share one query builder whose WHERE
 * conditions are joined with OR, so each table is covered by a single statement.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls
{
    internal sealed class GetSqlsToFindWhereUsedViaRegularPropertyHandler : IActionHandler<GetSqlsToFindWhereUsedViaRegularProperty, IEnumerable<string>>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheXProperties _cacheXProperties;
        private readonly IPermissions _permissions;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IEnvironmentAttributeModule _environmentAttributeModule;

        public GetSqlsToFindWhereUsedViaRegularPropertyHandler(
            IActionProcessor _actionProcessor,
            IDatabase _database,
            IErrorLookup _errorLookup,
            ICacheXProperties _cacheXProperties,
            IPermissions _permissions,
            ILogonUserInfo _logonUserInfo,
            IEnvironmentAttributeModule _environmentAttributeModule)
        {
            this._actionProcessor = _actionProcessor;
            this._database = _database;
            this._errorLookup = _errorLookup;
            this._cacheXProperties = _cacheXProperties;
            this._permissions = _permissions;
            this._logonUserInfo = _logonUserInfo;
            this._environmentAttributeModule = _environmentAttributeModule;
        }




        public IEnumerable<string> Invoke(GetSqlsToFindWhereUsedViaRegularProperty action)
        {
            var itemTypeInfo = action.ItemTypeInfo;
            var args = action.CmdParams;
            var possibleIDsInPropertyDataSource = itemTypeInfo.PossibleIDsInPropertyDataSource;
            var properties = _actionProcessor.Process(new GetPropertiesByDataSource(possibleIDsInPropertyDataSource))
                .Where(property => !XProperties.IsXPropertyName(property.PropertyName));

            var database = _database.InnDatabase;
            var sqls = new Dictionary<string, SelectQueryBuilder>();
            foreach (var property in properties)
            {
                var dataSourceThatItemReferencesUsing = property.InstanceData;
                var dataSourceThatItemReferencesPropImplType = property.ImplementationType;
                // A federated property's table may be absent from the database; such properties
                // are skipped instead of producing a query against a missing table.
                if (string.Equals("federated", dataSourceThatItemReferencesPropImplType, StringComparison.OrdinalIgnoreCase) && !database.TableExists(dataSourceThatItemReferencesUsing))
                {
                    continue;
                }

                // A table's SELECT and FROM are set up only for its first property. source_type is
                // bound to that first property's ItemTypeId, and later properties on the same
                // table only add conditions.
                if (!sqls.ContainsKey(dataSourceThatItemReferencesUsing))
                {
                    sqls.Add(dataSourceThatItemReferencesUsing, new SelectQueryBuilder(_errorLookup));
                    sqls[dataSourceThatItemReferencesUsing].ConditionBetweenWhereStatements = "OR";
                    // Every table adds its own source_type parameter to the shared args
                    // collection, so the parameter name is generated against args.
                    var paramName = database.GetUniqueParameterName("B", "source_type", args);
                    args.Add(paramName, InnovatorDataType.Item, property.ItemTypeId);
                    sqls[dataSourceThatItemReferencesUsing].AddSelect(database.GetTableName(dataSourceThatItemReferencesUsing) + ".[id] AS [source_id]");
                    sqls[dataSourceThatItemReferencesUsing].AddSelect(paramName + " AS [source_type]");
                    // Matches found through regular properties are never flagged for asterisks.
                    sqls[dataSourceThatItemReferencesUsing].AddSelect("@false AS [use_asterics]");
                    sqls[dataSourceThatItemReferencesUsing].AddFrom(database.GetTableName(dataSourceThatItemReferencesUsing));
                }

                // Two properties on one table yield two column = @id conditions joined by OR,
                // which matches rows where either column holds the root id.
                sqls[dataSourceThatItemReferencesUsing].AddWhere($"{database.QuoteName(property.PropertyName)} = @id");
            }

            // ToList builds every SQL string once here, so callers receive fixed statements.
            return sqls.Values.Select(sqlQuery => sqlQuery.GetResult()).ToList();
        }
    }
}
