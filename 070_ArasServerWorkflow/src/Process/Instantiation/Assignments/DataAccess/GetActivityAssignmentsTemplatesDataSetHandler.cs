/*
 * Loads the Activity Template Assignment rows whose source_id is one of the given ids, selecting
 * every property the cached item type lists. Rows with no related identity are left out. Results
 * come back ordered by sort order, so callers see them in template sequence.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Assignments.DataAccess;

namespace Aras.Server.Workflow.Process.Instantiation.Assignments.DataAccess
{
    internal sealed class GetActivityAssignmentsTemplatesDataSetHandler : IActionHandler<GetActivityAssignmentsTemplatesDataSet, IInnovatorDataSet>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheProperties _cacheProperties;
        private readonly IDatabase _database;

        public GetActivityAssignmentsTemplatesDataSetHandler(
            ICacheItemType cacheItemType,
            IErrorLookup errorLookup,
            ICacheProperties cacheProperties,
            IDatabase database)
        {
            _cacheItemType = cacheItemType;
            _errorLookup = errorLookup;
            _cacheProperties = cacheProperties;
            _database = database;
        }

        public IInnovatorDataSet Invoke(GetActivityAssignmentsTemplatesDataSet action)
        {
            var activityAssignmentTemplateInfo = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Template Assignment");
            // The id criteria supply both the WHERE clause text and its parameter values. The same
            // object goes to the parameter collection and to the format call, which keeps the
            // placeholders and values in step.
            var assignmentTemplateIdsCriteria = new ItemCriteria(_errorLookup, "source_id", action.Ids);
            var sqlParams = new InnovatorDBCommandParameterCollection(assignmentTemplateIdsCriteria);

            // The SELECT list comes from the item type's property names, so every column of the
            // cached definition is returned for each row.
            var sql = string.Format("SELECT {0}\r\nFROM   [ACTIVITY_TEMPLATE_ASSIGNMENT] \r\nWHERE  {1}\r\nAND [RELATED_ID] IS NOT NULL \r\nORDER  BY [SORT_ORDER]",
                                    activityAssignmentTemplateInfo.GetPropertyNamesForSelectAll(_cacheProperties),
                                    assignmentTemplateIdsCriteria.SqlClause);

            return _database.InnDatabase.ExecuteSelectCommand(sql, sqlParams);
        }
    }
}
