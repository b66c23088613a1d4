/*
 * Looks up a single activity assignment row by its id and returns its voting weight and
 * is_required flag as a data set, with a missing voting weight read as zero.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using WorkflowInternalAbstractions = Aras.Server.Workflow.Abstractions.Internal;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Adding.Getting.DataAccess
{
    internal sealed class GetNewAssignmentInfoDataSetHandler : IActionHandler<WorkflowInternalAbstractions.Activities.Evaluation.Delegation.Assignments.Adding.Getting.DataAccess.GetNewAssignmentInfoDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetNewAssignmentInfoDataSetHandler(IDatabase db)
        {
            this._db = db;
        }

        public IInnovatorDataSet Invoke(WorkflowInternalAbstractions.Activities.Evaluation.Delegation.Assignments.Adding.Getting.DataAccess.GetNewAssignmentInfoDataSet action)
        {
            var inDatabase = _db.InnDatabase;
            // The physical table name comes from the database layer rather than being written into
            // the query text.
            string tableName = inDatabase.GetTableName("ACTIVITY_ASSIGNMENT");

            // The function named by sqlNull is applied to voting_weight with @voting_weight as the
            // fallback, so a NULL weight comes back as 0.
            string sql = @"SELECT "
                + inDatabase.sqlNull() + @"([voting_weight], @voting_weight) AS [voting_weight], [is_required]"
                + @" FROM " + tableName
                + @" WHERE [id] = @id";

            var parms = new InnovatorDBCommandParameterCollection();
            // The assignment id is bound as a parameter rather than concatenated into the SQL.
            parms.Add("@id", InnovatorDataType.String, action.AssignmentId);
            parms.Add("@voting_weight", InnovatorDataType.Integer, 0);

            return inDatabase.ExecuteSelectCommand(sql, parms);
        }
    }
}
