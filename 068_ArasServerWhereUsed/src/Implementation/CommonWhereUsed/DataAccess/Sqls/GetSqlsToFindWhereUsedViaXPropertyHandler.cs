/*
 * Builds SQL that finds items referencing @id through x-properties on the possible data source
 * types, grouped so that each storage table of x-property values yields one UNION ALL string.
 * Properties come from GetPropertiesByDataSource, filtered to x-property names. Each becomes a
 * SelectQueryBuilder over its instance table, joined to its value table through a secured join.
 * Parameters go into the caller's cmdParams: one source type parameter per instance table and,
 * once anything was built, the shared security parameters that the joins reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess.DTO;
using PermissionsImplementation = Aras.Server.Core.PermissionsImplementation;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls
{
    internal sealed class GetSqlsToFindWhereUsedViaXPropertyHandler : IActionHandler<GetSqlsToFindWhereUsedViaXProperty, IEnumerable<string>>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheXProperties _cacheXProperties;
        private readonly IPermissions _permissions;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IEnvironmentAttributeModule _environmentAttributeModule;

        public GetSqlsToFindWhereUsedViaXPropertyHandler(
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

        public IEnumerable<string> Invoke(GetSqlsToFindWhereUsedViaXProperty action)
        {
            var typeInfo = action.ItemTypeInfo;
            var cmdParams = action.CmdParams;

            IList<string> possibleItemTypes = typeInfo.PossibleIDsInPropertyDataSource;
            IEnumerable<PropByDataSourceInfo> xProps = _actionProcessor.Process<IEnumerable<PropByDataSourceInfo>>(new GetPropertiesByDataSource(possibleItemTypes))
                .Where(x => XProperties.IsXPropertyName(x.PropertyName));

            InnovatorDatabase innDatabase = this._database.InnDatabase;
            Dictionary<string, List<SelectQueryBuilder>> queriesByStorageTable = new Dictionary<string, List<SelectQueryBuilder>>();
            Dictionary<string, string> sourceTypeByInstance = new Dictionary<string, string>();

            foreach (PropByDataSourceInfo xProp in xProps)
            {
                string instanceData = xProp.InstanceData;
                string implementationType = xProp.ImplementationType;
                // A property is skipped only when its implementation type is federated, in any
                // letter case, and its instance table does not exist; every other type is kept
                // without a table check.
                if (!string.Equals("federated", implementationType, StringComparison.OrdinalIgnoreCase) || innDatabase.TableExists(instanceData))
                {
                    string xPropName = xProp.PropertyName;
                    // Looks up the property by id in the x-property cache and takes the first
                    // value; First throws if the lookup returns nothing.
                    PropertyInfo propertyInfo = this._cacheXProperties
                        .GetXProperties(new[] { xProp.PropertyId }).Values
                        .First();

                    if (!queriesByStorageTable.ContainsKey(propertyInfo.StorageTable))
                    {
                        queriesByStorageTable.Add(propertyInfo.StorageTable, new List<SelectQueryBuilder>());
                    }

                    // Only one WHERE condition is added to each new builder, so the OR setting
                    // joins nothing here.
                    SelectQueryBuilder query = new SelectQueryBuilder(_errorLookup)
                    {
                        ConditionBetweenWhereStatements = "OR"
                    };

                    string sourceType;
                    // The source type parameter is created once per instance table and reused,
                    // bound to the item type id of the first property seen on that table; later
                    // properties of the same table share it.
                    if (!sourceTypeByInstance.TryGetValue(instanceData, out sourceType))
                    {
                        sourceType = innDatabase.GetUniqueParameterName("B", "source_type", cmdParams);
                        cmdParams.Add(sourceType, InnovatorDataType.Id, xProp.ItemTypeId);
                        sourceTypeByInstance.Add(instanceData, sourceType);
                    }

                    query.AddSelect(innDatabase.GetTableName(instanceData) + ".[id] AS [source_id]");
                    query.AddSelect(sourceType + " AS [source_type]");
                    query.AddSelect("@false AS [use_asterics]");

                    query.AddFrom(innDatabase.GetTableName(instanceData));
                    // A row matches when the x-property column equals @id and its companion
                    // column, named with the _$_permission suffix, is not null.
                    query.AddWhere(innDatabase.QuoteName(xPropName) + " = @id AND " + innDatabase.QuoteName(xPropName + "_$_permission") + " IS NOT NULL");

                    // These parameter names are bound below only if at least one query exists,
                    // which is the only case in which they are referenced.
                    var secParams = new SecuredFunctionParameters("@permType", "@identityList", "@identityListId", "@user_id", "NULL", "@env_attrs");

                    // The second argument is the instance table name and the storage table name
                    // joined by an underscore, e.g. instance X and storage table Y give X_Y.
                    string secJoin = XProperties.GetXPropertyValuesJoinClause(
                        instanceData,
                        instanceData + "_" + propertyInfo.StorageTable,
                        propertyInfo.StorageTable,
                        secParams,
                        false,
                        sourceTypeByInstance[instanceData],
                        innDatabase);

                    query.AddFrom(secJoin);

                    queriesByStorageTable[propertyInfo.StorageTable].Add(query);
                }
            }

            // With no qualifying property, cmdParams is left without the security parameters and
            // an empty list is returned.
            if (queriesByStorageTable.Count > 0)
            {
                // Permission type is the Get name, lower-cased.
                cmdParams.Add("@permType", InnovatorDataType.String, PermissionsImplementation.PermissionTypeConvert.ToString(PermissionType.Get).ToLowerInvariant());
                cmdParams.Add("@identityList", InnovatorDataType.String, string.Join(",", _permissions.CurrentSecurityPermissions.CurrentUserIdentitiesList));
                cmdParams.Add("@identityListId", InnovatorDataType.Id, _permissions.CurrentSecurityPermissions.IdentityListId);
                cmdParams.Add("@user_id", InnovatorDataType.Id, _logonUserInfo.ArasUserId);
                cmdParams.Add("@env_attrs", InnovatorDataType.String, _environmentAttributeModule.SerializeEvaluatedEnvironmentAttributes());
            }

            // Each storage table's queries are rendered and joined with UNION ALL into one string,
            // so two properties on the same value table yield a single statement.
            return queriesByStorageTable.Values
                .Select(queries =>
                    queries
                    .Select(query => query.GetResult())
                    .JoinWithUnionAll())
                .ToList();
        }
    }
}
