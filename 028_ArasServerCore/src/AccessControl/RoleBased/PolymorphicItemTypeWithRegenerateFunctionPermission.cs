/*
 * Adds dependent SQL functions on top of the polymorphic secured function; each one tests a single
 * item id against the secured function of the morph chosen by @perm_type_id. The constructor hooks
 * RebuildDependentSQLFunctions onto OnAfterRegenerateSecuredFunction, so the dependents are
 * rebuilt through that callback. Subclasses supply the function names, the excluded morph ids and
 * ConditionProperty. The default body is a flat IF/ELSE IF chain, wrapped in
 * DependentSQlFunctionTemplate and applied through RebuildSqlFunction, which drops and recreates a
 * function only when its text has changed.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.IOM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Aras.Server.Core.AccessControl.RoleBased
{
    internal abstract class PolymorphicItemTypeWithRegenerateFunctionPermission : PolymorphicItemTypePermission
    {
        private readonly IDatabase _database;
        private readonly ISqlFunctionHelper _sqlFunctionHelper;

        private const string DependentSQlFunctionTemplate = "\r\nCREATE FUNCTION [innovator].{0}\r\n(\r\n\t@perm_type_id char(32),\r\n\t@item_id char(32),\r\n\t@perm_type VARCHAR(32),\r\n\t@identity_list VARCHAR(MAX),\r\n\t@identity_list_id char(32),\r\n\t@cur_user_id CHAR(32),\r\n\t@env_attrs XML)\r\nRETURNS @IDS TABLE(ID CHAR(32) COLLATE database_default PRIMARY KEY)\r\nAS\r\nBEGIN\r\n{1}\r\n\tRETURN\r\nEND";
        private const string Top1String = "TOP 1 ";

        public abstract List<(string FunctionName, List<string> ExcludeItemTypeIds)> DependentFunctionInfos { get; }

        public abstract string ConditionProperty { get; }

        internal PolymorphicItemTypeWithRegenerateFunctionPermission(
            ItemTypeInfo itemType,
            IDatabase database,
            ISqlFunctionHelper sqlFunctionHelper,
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties,
            IXProperties xProperties,
            ICachePermissions cachePermissions,
            IServerConnection serverConnection,
            IErrorLookup errorLookup)
            : base(itemType, database, cacheItemType, cacheProperties, xProperties, cachePermissions, serverConnection, errorLookup)
        {
            _database = database;
            _sqlFunctionHelper = sqlFunctionHelper;

            // The method group binds to the most derived override, so a subclass's
            // RebuildDependentSQLFunctions is what runs after regeneration.
            OnAfterRegenerateSecuredFunction = RebuildDependentSQLFunctions;
        }

        protected static string CreateRebuildSqlFunction(string nameOfSqlFunction, StringBuilder sqlBodyForFunction)
        {
            string sqlFunctionStatment = string.Format(CultureInfo.InvariantCulture, DependentSQlFunctionTemplate, nameOfSqlFunction, sqlBodyForFunction.ToString());
            return sqlFunctionStatment;
        }

        private void PrepareBodyForSQLFunction(string itemTypeId, string itemTypeName, string topString, StringBuilder sqlBodyForFunction)
        {
            // Every branch after the first is prefixed with ELSE, so at most one IF body runs per
            // call.
            if (sqlBodyForFunction.Length > 0)
            {
                sqlBodyForFunction.Append("\tELSE ");
            }
            sqlBodyForFunction
                .Append(CultureInfo.InvariantCulture, $"\tIF @perm_type_id = '{_database.InnDatabase.QuoteValue(itemTypeId)}'\r\n\t\tINSERT INTO @IDS\r\n\t\tSELECT {topString}{ConditionProperty} FROM [secured].{_database.InnDatabase.QuoteName(itemTypeName)}(@perm_type, @identity_list, @identity_list_id, @cur_user_id, NULL, @env_attrs)\r\n\t\tWHERE {ConditionProperty} = @item_id\r\n");
        }

        private void CreateSqlFunction(string finishedSqlForExecuting)
        {
            _database.InnDatabase.ExecuteSQL(finishedSqlForExecuting);
        }


        protected virtual void RebuildDependentSQLFunctions(IDictionary<string, string> innovatorStatementMap)
        {
            string topString = string.Empty;

            // When filtering on a column other than ID, several rows can match @item_id, all
            // carrying the same value, which would violate the primary key on @IDS; TOP 1 keeps
            // just one.
            if (!ConditionProperty.Equals("ID", StringComparison.OrdinalIgnoreCase))
            {
                topString = Top1String;
            }

            foreach ((string functionName, List<string> excludeItemTypeIds) in DependentFunctionInfos)
            {
                var sb = new StringBuilder();

                foreach (var item in ItemTypesOfPolymorphicItems)
                {
                    if (!excludeItemTypeIds.Contains(item.Id))
                    {
                        PrepareBodyForSQLFunction(item.Id, item.InstanceData, topString, sb);
                    }
                }

                // If every morph is excluded, no statement is built and any existing function is
                // left in place.
                if (sb.Length > 0)
                {
                    string functionFullName = functionName;
                    string sqlFunctionStatment = CreateRebuildSqlFunction(functionFullName, sb);
                    RebuildSqlFunction(functionFullName, sqlFunctionStatment, innovatorStatementMap);
                }
            }
        }

        protected void RebuildSqlFunction(string functionName, string sqlFunctionStatment, IDictionary<string, string> existingInnovatorStatementMap)
        {
            // A missing entry leaves the statement null, so the function is created without a
            // prior drop.
            existingInnovatorStatementMap.TryGetValue(functionName, out string exitingFunctionStatement);

            var hasFunction = !string.IsNullOrEmpty(exitingFunctionStatement);

            // Identical text means nothing runs. Otherwise the function is dropped if present,
            // then recreated, and the map is updated so later comparisons see the new text.
            if (!string.Equals(exitingFunctionStatement, sqlFunctionStatment, StringComparison.Ordinal))
            {
                if (hasFunction)
                {
                    _sqlFunctionHelper.DropSqlFunction("innovator", functionName, false);
                }

                CreateSqlFunction(sqlFunctionStatment);
                existingInnovatorStatementMap[functionName] = sqlFunctionStatment;
            }
        }
    }
}
