/*
 * Fetches one assignment's id and voting weight by assignment id, with a null weight replaced by
 * zero through the database's null-substitution function. The table name comes from the database
 * rather than being written in. An id that matches no row gives an empty result set.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting.DataAccess;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting.DataAccess
{
    internal sealed class GetAssignmentVotingWeightDataSetHandler : IActionHandler<GetAssignmentVotingWeightDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetAssignmentVotingWeightDataSetHandler(IDatabase db)
        {
            _db = db;
        }

        public IInnovatorDataSet Invoke(GetAssignmentVotingWeightDataSet action)
        {
            InnovatorDatabase innDb = _db.InnDatabase;

            string assignTable = innDb.GetTableName("ACTIVITY_ASSIGNMENT");

            // The AS alias keeps the result column named voting_weight even though it is an
            // expression, so callers can read it by that name.
            string innovatorSql = " SELECT [id], "
                + innDb.sqlNull() + "([voting_weight], @voting_weight) AS [voting_weight] "
                + " FROM " + assignTable
                + " WHERE [id] = @id";

            var innovatorParams = new InnovatorDBCommandParameterCollection();
            innovatorParams.Add("@id", InnovatorDataType.String, action.AssignmentId);
            // Bound as float zero, this is the value returned when the stored weight is null.
            innovatorParams.Add("@voting_weight", InnovatorDataType.Float, 0);
            return innDb.ExecuteSelectCommand(innovatorSql, innovatorParams);
        }
    }
}
