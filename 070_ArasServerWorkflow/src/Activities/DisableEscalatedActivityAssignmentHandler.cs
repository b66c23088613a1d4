/*
 * Marks one activity assignment as disabled and flags its activity as escalated, in response to a
 * DisableEscalatedActivityAssignment action dispatched through the mediator. Both updates are sent
 * together as one SQL batch in a single ExecuteSQL call.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Activities;

namespace Aras.Server.Workflow.Activities
{
    internal sealed class DisableEscalatedActivityAssignmentHandler :
        Mediator.IActionHandler<DisableEscalatedActivityAssignment>
    {
        private readonly IDatabase _database;

        public DisableEscalatedActivityAssignmentHandler(IDatabase database)
        {
            this._database = database;
        }

        public void Invoke(DisableEscalatedActivityAssignment action)
        {
            InnovatorDatabase db = this._database.InnDatabase;
            string tbl = db.GetTableName("ACTIVITY_ASSIGNMENT");

            // The assignment row is matched by OldAssignmentId and the activity row by ActivityId.
            // Both flags are set from the same @true parameter value.
            string sql = @"
UPDATE " + tbl + @"
SET    [is_disabled] = @true 
WHERE  [id] = @act_assnmt_id
UPDATE [ACTIVITY] 
SET    [is_escalated] = @true 
WHERE  [id] = @act_id ";

            InnovatorDBCommandParameterCollection parms =
                    new InnovatorDBCommandParameterCollection();
            parms.Clear();
            parms.Add("@true", InnovatorDataType.String, "1");
            parms.Add("@act_id", InnovatorDataType.String, action.ActivityId);
            parms.Add("@act_assnmt_id", InnovatorDataType.String, action.OldAssignmentId);

            db.ExecuteSQL(sql, parms);
        }
    }
}
