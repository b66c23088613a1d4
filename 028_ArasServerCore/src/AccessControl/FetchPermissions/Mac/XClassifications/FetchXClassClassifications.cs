/*
 * Runs the generated SQL for is-classified-by conditions and turns each row into a per-item map
 * from alias to a bool. The SQL comes from the injected generator, and the keys are read back from
 * the same constant arguments the generator used as column aliases.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XClassifications
{
    internal class FetchXClassClassifications : IQuery<XClassClassificationsByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>>
    {
        private readonly IFetchXClassClassificationsSqlGenerator _fetchXClassClassificationsSqlGenerator;
        private readonly IDatabase _database;

        public FetchXClassClassifications(IFetchXClassClassificationsSqlGenerator fetchXClassClassificationsSqlGenerator, IDatabase database)
        {
            _database = database;
            _fetchXClassClassificationsSqlGenerator = fetchXClassClassificationsSqlGenerator;
        }

        public IDictionary<string, IReadOnlyDictionary<string, bool>> Ask(XClassClassificationsByItemIdQueryContext context)
        {
            var r = new Dictionary<string, IReadOnlyDictionary<string, bool>>();
            // With no IDs or no conditions, no SQL is built or run, and an empty map is returned.
            if (!context.ItemIds.Any() || !context.IsClassifiedByClassMethodCallExpressions.Any())
            {
                return r;
            }

            var sqlQuery = _fetchXClassClassificationsSqlGenerator.GetSqlQuery(context);

            var innovatorDataSets = _database.InnDatabase.ExecuteSelectCommand(sqlQuery.Sql, sqlQuery.Parameters).Enumerate();
            // Each expression must have exactly one parameter, and it must be a Constant, or
            // Single or the cast throws. Repeated aliases collapse here, matching the single
            // column the generator emits for each alias.
            var definedAliasSet = context.IsClassifiedByClassMethodCallExpressions.Select(x => ((QueryBuilder.Constant)x.Parameters.Single()).Value).ToHashSet();

            foreach (var innovatorDataSet in innovatorDataSets)
            {
                var resultItemId = innovatorDataSet.GetValue<string>("ID");
                var propertyDefinitionsValue = new Dictionary<string, bool>(definedAliasSet.Count);

                foreach (var key in definedAliasSet)
                {
                    // The generator emits '1' or '0' under each alias, and the row reader converts
                    // it to a bool.
                    var propertyValue = innovatorDataSet.GetValue<bool>(key);
                    propertyDefinitionsValue.Add(key, propertyValue);
                }

                // Dictionary.Add throws if an ID appears in two rows, so each ID must come back at
                // most once.
                r.Add(resultItemId, propertyDefinitionsValue);
            }

            return r;
        }
    }
}
