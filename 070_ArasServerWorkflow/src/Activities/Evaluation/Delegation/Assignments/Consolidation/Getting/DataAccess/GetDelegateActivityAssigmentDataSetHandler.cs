/*
 * Finds the other assignments on an activity that belong to the delegate, leaving out the given
 * assignment and disabled rows. Returns each row's id, its voting weight (0 when NULL) and its
 * path (empty when NULL). The IsClosed flag on the action chooses between closed and still-open
 * assignments.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using WorkflowInternalAbstractions = Aras.Server.Workflow.Abstractions.Internal;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.DataAccess
{
    internal sealed class GetDelegateActivityAssigmentDataSetHandler : IActionHandler<WorkflowInternalAbstractions.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.DataAccess.GetDelegateActivityAssigmentDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetDelegateActivityAssigmentDataSetHandler(IDatabase db)
        {
            this._db = db;
        }

        public IInnovatorDataSet Invoke(WorkflowInternalAbstractions.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.DataAccess.GetDelegateActivityAssigmentDataSet action)
        {
            var inDatabase = _db.InnDatabase;
            string tableName = inDatabase.GetTableName("ACTIVITY_ASSIGNMENT");

            var parms = new InnovatorDBCommandParameterCollection();
            parms.Add("@id", InnovatorDataType.String, action.ActivityId);
            parms.Add("@asmnt_id", InnovatorDataType.String, action.AssignmentId);
            parms.Add("@delegate_to_id", InnovatorDataType.String, action.DelegateTo);
            // Rows are kept when is_disabled differs from "1" or is NULL, and the explicit IS NULL
            // test is needed because a comparison with NULL never counts as true.
            parms.Add("@is_disabled", InnovatorDataType.Boolean, "1");
            // Empty text is the fallback for a NULL path. The path column carries no alias in the
            // select list.
            parms.Add("@path", InnovatorDataType.Text, string.Empty);
            parms.Add("@voting_weight", InnovatorDataType.Integer, 0);

            string sql = @" SELECT [id], "
                + inDatabase.sqlNull() + @"([voting_weight], @voting_weight) AS [voting_weight], "
                + inDatabase.sqlNull() + @"([path], @path) "
                + @" FROM " + tableName
                + @" WHERE ([is_disabled]<>@is_disabled OR [is_disabled] IS NULL) AND [source_id]=@id AND [related_id]=@delegate_to_id AND [id]<>@asmnt_id";
            // With IsClosed false, only rows whose closed_on is NULL are kept; with true, only
            // rows that have a closed_on value.
            sql += action.IsClosed
                ? " AND closed_on IS NOT NULL"
                : " AND [closed_on] IS NULL";

            return inDatabase.ExecuteSelectCommand(sql, parms);
        }
    }
}
