/*
 * Builds and runs one SQL select that gathers relationship rows from several relationship tables
 * for a set of source items. Each relationship type adds a SELECT block over its own table, tagged
 * with its position in the input list. The blocks are merged with UNION ALL and then filtered by
 * the source criteria. Rows whose BEHAVIOR is hard_fixed or hard_float are left out. The returned
 * data set has id, related_id and relship_idx columns.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.DataAccess
{
    internal sealed record QueryRelationshipInstancesFromDb(List<RelationshipTypeInfo> Relships, ItemCriteria Criteria) : IAction<IInnovatorDataSet>;

    internal sealed class QueryRelationshipInstancesFromDbHandler : IActionHandler<QueryRelationshipInstancesFromDb, IInnovatorDataSet>
    {
        private readonly IDatabase _db;
        public QueryRelationshipInstancesFromDbHandler(IDatabase db) => _db = db;

        public IInnovatorDataSet Invoke(QueryRelationshipInstancesFromDb action)
        {
            var relationship_infos = action.Relships;
            var source_items_criteria = action.Criteria;

            var relationship_instance_query_blocks = new List<string>(relationship_infos.Count - 1);
            var relationship_instance_query_parameters = new InnovatorDBCommandParameterCollection(source_items_criteria);
            for (var relationship_index = 0; relationship_index < relationship_infos.Count; relationship_index++)
            {
                var relationship_info = relationship_infos[relationship_index];
                var relationship_index_string = Conversions.ToString(relationship_index);
                // AddUnique gives each block its own parameter name, so the third relationship
                // type gets the string value "2" in its relship_idx column.
                var index_parameter_name = relationship_instance_query_parameters.AddUnique("index", InnovatorDataType.String, relationship_index_string);
                relationship_instance_query_blocks.Add(
$@"SELECT [ID], 
[SOURCE_ID], 
[RELATED_ID], 
{index_parameter_name} as relship_idx 
FROM   {_db.InnDatabase.GetTableName(relationship_info)}
WHERE  [BEHAVIOR] <> @behavior1 
AND [BEHAVIOR] <> @behavior2 
");
            }
            // SOURCE_ID is dropped from the outer select because it is needed only for the join or
            // WHERE below.
            var query_relationship_instances_sql = $@"SELECT A.id, 
A.related_id, 
A.relship_idx 
FROM   ({string.Join(" UNION ALL ", relationship_instance_query_blocks)}) AS A ";
            // For a SqlClause criteria, the clause is used as a row source joined on ID; otherwise
            // it is inserted as a single value compared with SOURCE_ID.
            if (source_items_criteria.CriteriaType == ItemCriteriaType.SqlClause)
            {
                query_relationship_instances_sql += $@"       INNER JOIN {source_items_criteria.SqlClause} AS B
ON A.[SOURCE_ID] = B.[ID]";
            }
            else
            {
                query_relationship_instances_sql += $" WHERE A.[SOURCE_ID] = {source_items_criteria.SqlClause}";
            }
            // Both behavior parameters are shared by every UNION block, so one pair of values
            // excludes the two behaviors from all tables.
            relationship_instance_query_parameters.Add("@behavior1", InnovatorDataType.String, "hard_fixed");
            relationship_instance_query_parameters.Add("@behavior2", InnovatorDataType.String, "hard_float");
            return _db.InnDatabase.ExecuteSelectCommand(query_relationship_instances_sql, relationship_instance_query_parameters);
        }
    }
}
