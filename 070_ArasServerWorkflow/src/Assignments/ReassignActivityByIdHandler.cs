/*
 * Handles a ReassignActivityById action by pointing an activity's assignments at a new identity in
 * one UPDATE.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;

namespace Aras.Server.Workflow.Assignments
{
    internal sealed class ReassignActivityByIdHandler :
        Mediator.IActionHandler<ReassignActivityById>
    {
        private readonly IDatabase _database;

        public ReassignActivityByIdHandler(IDatabase database)
        {
            this._database = database;
        }

        public void Invoke(ReassignActivityById action)
        {
            InnovatorDatabase db = this._database.InnDatabase;

            // The filter is on source_id, not id, so every assignment row of the activity gets
            // IdentityId as its related_id. An activity with three assignments ends up with all
            // three on the same identity.
            string sql = @" UPDATE " + db.GetTableName("ACTIVITY_ASSIGNMENT")
                       + @" SET [related_id] = @related_id "
                       + @" WHERE [source_id] = @source_id";

            InnovatorDBCommandParameterCollection parms =
                    new InnovatorDBCommandParameterCollection();
            parms.Add("@source_id", InnovatorDataType.String, action.ActivityId);
            parms.Add("@related_id", InnovatorDataType.String, action.IdentityId);
            db.ExecuteSQL(sql, parms);
        }
    }
}
