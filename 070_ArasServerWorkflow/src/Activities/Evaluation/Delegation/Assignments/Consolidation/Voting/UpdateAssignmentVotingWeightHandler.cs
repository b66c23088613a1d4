/*
 * Writes a new voting weight onto a single assignment row found by its id, using a parameterized
 * UPDATE on the resolved assignment table; nothing is returned to the caller.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting
{
    internal sealed class UpdateAssignmentVotingWeightHandler : IActionHandler<UpdateAssignmentVotingWeight>
    {
        private readonly IDatabase _db;

        public UpdateAssignmentVotingWeightHandler(IDatabase db)
        {
            _db = db;
        }

        public void Invoke(UpdateAssignmentVotingWeight action)
        {
            InnovatorDatabase innDb = _db.InnDatabase;

            string tableName = innDb.GetTableName("ACTIVITY_ASSIGNMENT");
            string innovatorSql = "UPDATE " + tableName
                + " SET [voting_weight]=@voting_weight WHERE [id]=@id";

            var innovatorParams = new InnovatorDBCommandParameterCollection();
            // The weight is turned into a string with the Visual Basic conversion helper before
            // binding, though the parameter is declared as a float.
            innovatorParams.Add("@voting_weight", InnovatorDataType.Float, Conversions.ToString(action.VotingWeight));
            innovatorParams.Add("@id", InnovatorDataType.String, action.AssignmentId);

            // The return value is discarded, so the caller gets no sign of whether any row was
            // changed.
            _ = innDb.ExecuteSQL(innovatorSql, innovatorParams);
        }
    }
}
