/*
 * Builds one SELECT that returns item.[ID] and a '1'/'0' column for each distinct
 * is-X-property-defined alias, for the requested items. The per-expression generators share one
 * MethodGeneratorContext. The joins they record are written after FROM and before the WHERE on the
 * ID list.
 */
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XDefined
{
    internal class FetchXPropertyDefinedSqlGenerator : IFetchXPropertyDefinedSqlGenerator
    {
        private readonly IDatabase _database;
        private readonly IXProperties _xProperties;
        private readonly IErrorLookup _errorLookup;

        public FetchXPropertyDefinedSqlGenerator(IDatabase database, IXProperties xProperties, IErrorLookup errorLookup)
        {
            _database = database;
            _xProperties = xProperties;
            _errorLookup = errorLookup;
        }

        public SqlQuery GetSqlQuery(XPropertyDefinedByItemIdQueryContext args)
        {
            // A single context for all expressions, so all their joins gather in one list that is
            // emitted after FROM.
            var methodGeneratorContext = new MethodGeneratorContext(new HashSet<string>(), args.ItemType, false);
            var selectColumnList = new List<string>();
            var generatedAliasSet = new HashSet<string>();

            foreach (var expression in args.IsXPropertyDefinedMethodCallExpressions)
            {
                var definedAlias = ((QueryBuilder.Constant)expression.Parameters.Single()).Value;

                // Handle aliases that are reused
                if (generatedAliasSet.Contains(definedAlias))
                {
                    continue;
                }

                generatedAliasSet.Add(definedAlias);

                // Each distinct alias gets its own generator, built from the X properties, the
                // database and the error lookup.
                var codeGenerator = new CurrentItemIsXPropertyDefinedMethodCodeGenerator(_xProperties, _database.InnDatabase, _errorLookup);
                var sql = codeGenerator.Generate(expression, methodGeneratorContext);

                // Quotes in the alias are doubled to keep the literal intact. For example, a'b is
                // written as 'a''b'.
                selectColumnList.Add($"CASE WHEN {sql} THEN '1' ELSE '0' END AS '{definedAlias?.Replace("'", "''")}'");
            }

            var query = new StringBuilder();

            const string innovatorItemTableAlias = "item";
            var n = $"{innovatorItemTableAlias}.[ID]";
            query.AppendWindowsLine("SELECT " + n);

            // Without any conditions, the query returns only the IDs.
            if (selectColumnList.Any())
                query.AppendWindowsLine(", " + string.Join(", ", selectColumnList));

            var innovatorItemTable = _database.InnDatabase.GetTableName(args.ItemType);
            query.AppendWindowsLine("FROM " + innovatorItemTable + " " + innovatorItemTableAlias);
            foreach (var x in methodGeneratorContext.JoinStatements)
            {
                query.AppendWindowsLine(x);
            }

            var innovatorDbCommandParameterCollection = new InnovatorDBCommandParameterCollection()
            {
                { "@itemIds", InnovatorDataType.String, string.Join(",", args.ItemIds) },
            };

            query.AppendWindowsLine($"WHERE {n} IN (SELECT id FROM GenerateTableOfIDs(@itemIds))");

            return new SqlQuery(query.ToString(), innovatorDbCommandParameterCollection);
        }
    }
}
