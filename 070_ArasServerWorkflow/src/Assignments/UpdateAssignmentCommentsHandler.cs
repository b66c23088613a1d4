/*
 * Handles an UpdateAssignmentComments action by overwriting the comments column of the one
 * activity assignment row matched by AssignmentId.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;

namespace Aras.Server.Workflow.Assignments
{
    internal sealed class UpdateAssignmentCommentsHandler :
        Mediator.IActionHandler<UpdateAssignmentComments>
    {
        private readonly IDatabase _database;

        public UpdateAssignmentCommentsHandler(IDatabase database)
        {
            this._database = database;
        }

        public void Invoke(UpdateAssignmentComments action)
        {
            InnovatorDatabase db = this._database.InnDatabase;

            string sql = @" UPDATE " + db.GetTableName("ACTIVITY_ASSIGNMENT")
                       + @" SET [comments] = @comments "
                       + @" WHERE [id] = @id";

            InnovatorDBCommandParameterCollection parms =
                    new InnovatorDBCommandParameterCollection();
            parms.Add("@id", InnovatorDataType.String, action.AssignmentId);
            // Comments are bound as Text rather than String, unlike the id. The new value replaces
            // any earlier comments rather than being appended to them.
            parms.Add("@comments", InnovatorDataType.Text, action.Comments);
            db.ExecuteSQL(sql, parms);
        }
    }
}
