/*
 * Builds one SELECT that returns item.[ID] for each requested item, plus one '1'/'0' column for
 * each distinct is-classified-by alias. A MethodGeneratorContext is shared by all the expression
 * generators and gathers the join statements they need. Those joins are written after FROM and
 * before the WHERE that filters on the ID list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XClassifications
{
    internal class FetchXClassClassificationsSqlGenerator : IFetchXClassClassificationsSqlGenerator
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheXProperties _cacheXProperties;
        private readonly IDatabase _database;

        public FetchXClassClassificationsSqlGenerator(ICacheItemType cacheItemType, ICacheXProperties cacheXProperties, IDatabase database)
        {
            _cacheItemType = cacheItemType;
            _cacheXProperties = cacheXProperties;
            _database = database;
        }

        public SqlQuery GetSqlQuery(XClassClassificationsByItemIdQueryContext args)
        {
            // This is created once so that joins from every expression gather in one list, which
            // is emitted below.
            var methodGeneratorContext = new MethodGeneratorContext(new HashSet<string>(), args.ItemType, false);
            var selectColumnList = new List<string>();
            var generatedAliasSet = new HashSet<string>();

            foreach (var expression in args.IsClassifiedByClassMethodCallExpressions)
            {
                var definedAlias = ((QueryBuilder.Constant)expression.Parameters.Single()).Value;

                // Handle aliases that are reused
                if (generatedAliasSet.Contains(definedAlias))
                {
                    continue;
                }

                generatedAliasSet.Add(definedAlias);

                // A new code generator is made for each distinct alias, and each one writes its
                // joins into the shared context.
                var codeGenerator = new CurrentItemIsClassifiedByXClassMethodCodeGenerator(_cacheItemType, _cacheXProperties);
                var sql = codeGenerator.Generate(expression, methodGeneratorContext);

                // Single quotes in the alias are doubled so it stays one SQL string literal. For
                // example, the alias a'b becomes 'a''b'.
                selectColumnList.Add($"CASE WHEN {sql} THEN '1' ELSE '0' END AS '{definedAlias?.Replace("'", "''")}'");
            }

            var query = new StringBuilder();

            const string innovatorItemTableAlias = "item";
            // n is "item.[ID]"; the same text is used for the selected column and for the WHERE
            // filter.
            var n = $"{innovatorItemTableAlias}.[ID]";
            query.AppendWindowsLine("SELECT " + n);

            // With no conditions, only the ID column is selected.
            if (selectColumnList.Any())
                query.AppendWindowsLine(", " + string.Join(", ", selectColumnList));

            var innovatorItemTable = _database.InnDatabase.GetTableName(args.ItemType);
            query.AppendWindowsLine("FROM " + innovatorItemTable + " " + innovatorItemTableAlias);
            foreach (var x in methodGeneratorContext.JoinStatements)
            {
                query.AppendWindowsLine(x);
            }

            var innovatorDbCommandParameterCollection = new InnovatorDBCommandParameterCollection();
            // The IDs travel as a single comma-joined string parameter. For example, IDs A and B
            // become "A,B", and GenerateTableOfIDs splits it back into rows.
            innovatorDbCommandParameterCollection.Add("@itemIds", InnovatorDataType.String, string.Join(",", args.ItemIds));

            query.AppendWindowsLine($"WHERE {n} IN (SELECT id FROM GenerateTableOfIDs(@itemIds))");

            return new SqlQuery(query.ToString(), innovatorDbCommandParameterCollection);
        }
    }
}
