/*
 * Runs the generated SQL for is-X-property-defined conditions and turns each row into a per-item
 * map from alias to a bool. The injected generator builds the SQL, and the constant argument of
 * each expression names the column that is read back.
 */
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.DBClasses;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XDefined
{
    internal class FetchXPropertyDefined : IQuery<XPropertyDefinedByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>>
    {
        private readonly IFetchXPropertyDefinedSqlGenerator _fetchXPropertyDefinedSqlGenerator;
        private readonly IDatabase _database;

        public FetchXPropertyDefined(IFetchXPropertyDefinedSqlGenerator fetchXPropertyDefinedSqlGenerator, IDatabase database)
        {
            _database = database;
            _fetchXPropertyDefinedSqlGenerator = fetchXPropertyDefinedSqlGenerator;
        }

        public IDictionary<string, IReadOnlyDictionary<string, bool>> Ask(XPropertyDefinedByItemIdQueryContext context)
        {
            var r = new Dictionary<string, IReadOnlyDictionary<string, bool>>();
            // With no IDs or no conditions, the database is not queried, and an empty map is
            // returned.
            if (!context.ItemIds.Any() || !context.IsXPropertyDefinedMethodCallExpressions.Any())
            {
                return r;
            }

            var sqlQuery = _fetchXPropertyDefinedSqlGenerator.GetSqlQuery(context);

            var innovatorDataSets = _database.InnDatabase.ExecuteSelectCommand(sqlQuery.Sql, sqlQuery.Parameters).Enumerate();
            // Each expression needs exactly one parameter, and it must be a Constant, or this
            // throws. Duplicate aliases collapse to one key, just as the generator emits one
            // column for each.
            var definedAliasSet = context.IsXPropertyDefinedMethodCallExpressions.Select(x => ((QueryBuilder.Constant)x.Parameters.Single()).Value).ToHashSet();

            foreach (var innovatorDataSet in innovatorDataSets)
            {
                var resultItemId = innovatorDataSet.GetValue<string>("ID");
                var propertyDefinitionsValue = new Dictionary<string, bool>(definedAliasSet.Count);

                foreach (var key in definedAliasSet)
                {
                    // Each column holds the '1' or '0' the generator's CASE emits, and it is read
                    // here as a bool.
                    var propertyValue = innovatorDataSet.GetValue<bool>(key);
                    propertyDefinitionsValue.Add(key, propertyValue);
                }

                // Add throws on a repeated ID, so the SQL must return each item once.
                r.Add(resultItemId, propertyDefinitionsValue);
            }

            return r;
        }
    }
}
