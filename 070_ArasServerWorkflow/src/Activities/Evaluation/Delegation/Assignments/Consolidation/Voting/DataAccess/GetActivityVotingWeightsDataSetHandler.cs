/*
 * Reads the id and voting weight of every assignment on one activity whose path matches the
 * requested path, whose closed_on is set and whose is_disabled is not "1". The mediator calls the
 * handler with the action, which builds parameterized SQL against the assignment table name
 * resolved by the database. The handler returns the raw result set.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting.DataAccess;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting.DataAccess
{
    internal sealed class GetActivityVotingWeightsDataSetHandler : IActionHandler<GetActivityVotingWeightsDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetActivityVotingWeightsDataSetHandler(IDatabase db)
        {
            _db = db;
        }

        public IInnovatorDataSet Invoke(GetActivityVotingWeightsDataSet action)
        {
            InnovatorDatabase innDb = _db.InnDatabase;

            string assignTable = innDb.GetTableName("ACTIVITY_ASSIGNMENT");
            // Only closed assignments count, so the result holds just the votes already cast on
            // that path.
            string innovatorSql = " SELECT id,"
                + innDb.sqlNull() + "(voting_weight,@voting_weight) voting_weight "
                + " FROM " + assignTable
                + " WHERE is_disabled!=@str_1 AND closed_on IS NOT NULL AND source_id=@id AND path=@name";

            var innovatorParams = new InnovatorDBCommandParameterCollection();
            innovatorParams.Add("@id", InnovatorDataType.String, action.ActivityId);
            innovatorParams.Add("@name", InnovatorDataType.String, action.PathToComplete);
            // This float zero is the fallback the null-substitution function returns, so a closed
            // assignment with no stored weight reads as 0 rather than null.
            innovatorParams.Add("@voting_weight", InnovatorDataType.Float, 0);
            innovatorParams.Add("@str_1", InnovatorDataType.String, "1");
            return innDb.ExecuteSelectCommand(innovatorSql, innovatorParams);

        }
    }
}
