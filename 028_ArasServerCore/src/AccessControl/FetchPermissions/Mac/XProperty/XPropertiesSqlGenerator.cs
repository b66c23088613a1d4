/*
 * Builds one parameterized SQL SELECT that returns, for a list of item ids, each distinct
 * x-property value and its companion "$IS_DEFINED" column. Each metadata x-property adds its joins
 * and parameters through its own query builder. Joins are merged in a set, and parameters are
 * deduplicated by name. The ids travel as one comma-joined string parameter that
 * GenerateTableOfIDs expands in the WHERE clause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XProperty
{
    internal class XPropertiesSqlGenerator : IXPropertiesSqlGenerator
    {
        private readonly IDatabase _database;
        /// <summary>
        /// Suffix for the companion column alias, so a property named "color" also selects
        /// "color$IS_DEFINED".
        /// </summary>
        internal const string IsDefinedAliasPostfix = "$IS_DEFINED";

        public XPropertiesSqlGenerator(IDatabase database)
        {
            _database = database;
        }

        public SqlQuery GetSqlQuery(XPropertiesByItemIdQueryContext args)
        {
            // Only JoinStatements of this context is used here; being a set, an identical join
            // produced by several properties is emitted once.
            var methodGeneratorContext = new MethodGeneratorContext(new HashSet<string>(), args.ItemType, false);
            var selectedProperties = new List<string>();
            var addedProperties = new HashSet<string>();
            var bindedParams = new HashSet<string>();
            var dbParamCollection = new InnovatorDBCommandParameterCollection();
            foreach (var allowedXProperty in args.MetadataXProperties)
            {
                // A repeated property name is skipped and the first occurrence wins, so no column
                // is selected twice.
                if (addedProperties.Contains(allowedXProperty.Name))
                {
                    continue;
                }

                addedProperties.Add(allowedXProperty.Name);

                // A fresh instance per property, so the loop below sees only this property's joins
                // and parameters.
                var dumbQueryInfo = new DumbQueryDataInfo(args.ItemType);
                allowedXProperty
                    .GetSqlQueryBuilderInstance()
                    .AddJoinForXPropertyValuesTable("item", dumbQueryInfo, true, _database.InnDatabase);
                methodGeneratorContext.JoinStatements.UnionWith(dumbQueryInfo.JoinStatements);
                foreach (var param in dumbQueryInfo.DbCommandParameters)
                {
                    // Parameters sharing a name are bound once; the first one seen is kept.
                    if (bindedParams.Contains(param.Name))
                    {
                        continue;
                    }

                    bindedParams.Add(param.Name);
                    dbParamCollection.Add(param);
                }

                // Uses the same "item" base alias as the join above, so the column reference
                // matches the joined table's alias.
                var tableAlias = _database.InnDatabase.QuoteName(allowedXProperty.GetSqlQueryBuilderInstance().GetForeignTableAlias("item"));
                var propertyName = _database.InnDatabase.QuoteName(allowedXProperty.Name);
                var isDefinedPropertyName = _database.InnDatabase.QuoteName(allowedXProperty.Name + IsDefinedAliasPostfix);
                selectedProperties.Add(FormattableString.Invariant($"{tableAlias}.{propertyName}"));
                selectedProperties.Add(FormattableString.Invariant($"{tableAlias}.{isDefinedPropertyName}"));
            }

            var sb = new StringBuilder();
            var idColumn = "item.[ID]";

            sb.AppendWindowsLine("SELECT " + idColumn);
            // With no x-properties the query returns only the ID column.
            if (selectedProperties.Any())
            {
                sb.AppendWindowsLine(", " + string.Join(", ", selectedProperties));
            }

            var tableName = _database.InnDatabase.GetTableName(args.ItemType);

            sb.AppendWindowsLine("FROM " + tableName + " item");

            foreach (var joinStatement in methodGeneratorContext.JoinStatements)
            {
                sb.AppendWindowsLine(joinStatement);
            }

            // For example, ids A and B are passed as the single value "A,B".
            dbParamCollection.Add("@itemIds", InnovatorDataType.String, string.Join(",", args.ItemIds));

            sb.AppendWindowsLine($"WHERE {idColumn} IN (SELECT id FROM {"GenerateTableOfIDs"}({"@itemIds"}))");

            return new SqlQuery(sb.ToString(), dbParamCollection);
        }
    }
}
