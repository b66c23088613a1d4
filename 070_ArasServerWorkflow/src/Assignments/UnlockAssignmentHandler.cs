/*
 * Handles an UnlockAssignment action by clearing locked_by_id on the activity assignment row whose
 * id matches AssignmentId.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;

namespace Aras.Server.Workflow.Assignments
{
    internal sealed class UnlockAssignmentHandler :
        Mediator.IActionHandler<UnlockAssignment>
    {
        private readonly IDatabase _database;

        public UnlockAssignmentHandler(IDatabase database) => this._database = database;

        public void Invoke(UnlockAssignment action)
        {
            InnovatorDatabase db = this._database.InnDatabase;

            // Null is written as a literal in the SQL, so only the id needs a parameter.
            string sql = @" UPDATE " + db.GetTableName("ACTIVITY_ASSIGNMENT")
                       + @" SET [locked_by_id] = null WHERE id = @id";

            InnovatorDBCommandParameterCollection parms =
                    new InnovatorDBCommandParameterCollection();
            parms.Add("@id", InnovatorDataType.String, action.AssignmentId);
            db.ExecuteSQL(sql, parms);
        }
    }
}
