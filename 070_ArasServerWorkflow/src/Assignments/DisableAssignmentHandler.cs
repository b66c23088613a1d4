/*
 * Handles a DisableAssignment action by setting the disabled flag on the one activity assignment
 * row whose id matches AssignmentId, using a single parameterized UPDATE.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;

namespace Aras.Server.Workflow.Assignments
{
    internal sealed class DisableAssignmentHandler :
        Mediator.IActionHandler<DisableAssignment>
    {
        private readonly IDatabase _database;

        public DisableAssignmentHandler(IDatabase database)
        {
            this._database = database;
        }

        public void Invoke(DisableAssignment action)
        {
            InnovatorDatabase db = this._database.InnDatabase;

            // The table name is resolved by GetTableName and joined into the SQL text, while the
            // id and flag value are bound as parameters. An id that matches no row changes
            // nothing.
            string sql = @" UPDATE " + db.GetTableName("ACTIVITY_ASSIGNMENT")
                       + @" SET [IS_DISABLED] = @is_disabled "
                       + @" WHERE [ID] = @id ";

            InnovatorDBCommandParameterCollection parms =
                    new InnovatorDBCommandParameterCollection();
            parms.Add("@id", InnovatorDataType.String, action.AssignmentId);
            parms.Add("@is_disabled", InnovatorDataType.String, "1");
            db.ExecuteSQL(sql, parms);
        }
    }
}
