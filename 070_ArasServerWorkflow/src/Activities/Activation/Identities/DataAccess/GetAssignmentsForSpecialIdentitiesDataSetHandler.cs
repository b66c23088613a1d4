/*
 * Lists the assignments of one activity whose identity is one of the placeholders named Creator,
 * Owner or Manager. It returns each assignment id as a_id and the identity name as i_name, the
 * name that UpdateAssignmentForSpecialIdentityHandler later uses to choose the replacement id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities.DataAccess;

namespace Aras.Server.Workflow.Activities.Activation.Identities.DataAccess;

internal sealed class GetAssignmentsForSpecialIdentitiesDataSetHandler : IActionHandler<GetAssignmentsForSpecialIdentitiesDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _db;

    public GetAssignmentsForSpecialIdentitiesDataSetHandler(IDatabase db)
    {
        _db = db;
    }

    public IInnovatorDataSet Invoke(GetAssignmentsForSpecialIdentitiesDataSet action)
    {
        InnovatorDatabase innDb = _db.InnDatabase;
        // The inner join drops assignments that have no matching IDENTITY row. Names are matched
        // by plain equality, under whatever string comparison the database applies.
        string sql = @"
SELECT ass.id     a_id, 
       ident.name i_name 
FROM   [ACTIVITY_ASSIGNMENT] ass 
       INNER JOIN [IDENTITY] ident 
         ON ass.related_id = ident.id 
WHERE  ass.source_id = @activity_id 
       AND ( ident.name = @creator 
              OR ident.name = @owner 
              OR ident.name = @manager ) ";

        var parms = new InnovatorDBCommandParameterCollection();
        parms.Add("@activity_id", InnovatorDataType.Item, action.ActivityId);
        // These three values must match the names that GetRelatedId checks, or matched rows would
        // resolve to no id.
        parms.Add("@creator", InnovatorDataType.String, "Creator");
        parms.Add("@owner", InnovatorDataType.String, "Owner");
        parms.Add("@manager", InnovatorDataType.String, "Manager");

        return innDb.ExecuteSelectCommand(sql, parms);
    }
}
