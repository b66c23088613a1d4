/*
 * Stores new values for one assignment's activity variables by running one parameterized UPDATE
 * per variable against the activity variable value table, matching rows by variable id and
 * assignment id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

namespace Aras.Server.Workflow.Activities.Evaluation
{
    internal sealed class UpdateVariablesHandler(IDatabase database) : IActionHandler<UpdateVariables>
    {
        private readonly IDatabase _database = database;

        public void Invoke(UpdateVariables action)
        {
            var innDatabase = _database.InnDatabase;
            var variables = action.Variables;

            // An empty variable list returns before any SQL is built or run.
            if (variables.Length == 0)
            {
                return;
            }

            // Only the table name is formatted into the text; all values are bound as parameters.
            var sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, "UPDATE {0} SET [value]=@value WHERE [variable]=@variable AND [source_id]=@source_id", innDatabase.GetTableName("ACTIVITY_VARIABLE_VALUE"));

            foreach (var variable in variables)
            {
                var parameters = new InnovatorDBCommandParameterCollection
                {
                    { "@value", InnovatorDataType.String, variable.Value },
                    { "@variable", InnovatorDataType.Id, variable.Id },
                    { "@source_id", InnovatorDataType.Id, action.AssignmentId }
                };

                // The result is discarded, so a variable with no matching row is silently left
                // unchanged.
                _ = innDatabase.ExecuteSQL(sql, parameters);
            }
        }
    }
}
