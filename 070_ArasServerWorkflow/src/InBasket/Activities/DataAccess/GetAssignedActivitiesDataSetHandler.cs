/*
 * Runs the SQL that lists open activity assignments visible to a user. An assignment counts when
 * it is bound to any identity the user belongs to. It joins each assignment up through its
 * activity and process to the attached item and its ItemType. It then filters by the in-basket
 * view mode and returns the raw data set for GetAssignedActivitiesInfo to map.
 */
using System;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.InBasket.Activities.DataAccess
{
  internal sealed class GetAssignedActivitiesDataSetHandler : IActionHandler<GetAssignedActivitiesDataSet, IInnovatorDataSet>
  {
    private readonly IDatabase _database;
    private readonly ICacheIdentity _cacheIdentity;

    public GetAssignedActivitiesDataSetHandler(IDatabase database, ICacheIdentity cacheIdentity)
    {
      _database = database;
      _cacheIdentity = cacheIdentity;
    }

    public IInnovatorDataSet Invoke(GetAssignedActivitiesDataSet action)
    {
      var db = _database.InnDatabase;

      // The user's identity list comes back already formatted for SQL.
      var identities = IdentitiesManager.Create(db, _cacheIdentity, action.UserId);
      var idenListUsesTemp = identities.AllIdentitiesSqlList;
      // Both copies start equal; IsIdListStandard may rewrite them by ref, one as a parameter
      // value and one as the text placed inside the IN clause.
      var idenListUsesCte = idenListUsesTemp;

      InnovatorDBCommandParameterCollection parms = new InnovatorDBCommandParameterCollection();
      parms.Add("@false", InnovatorDataType.Boolean, "0");
      parms.Add("@active_state", InnovatorDataType.String, "Active");
      parms.Add("@pending_state", InnovatorDataType.String, "Pending");
      parms.Add("@fake_id", InnovatorDataType.Id, "XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");

      // @idens_list is bound only when IsIdListStandard returns true; otherwise the IN clause uses
      // the list text as is.
      if (db.IsIdListStandard(ref idenListUsesTemp, "@idens_list", ref idenListUsesCte))
      {
        parms.Add("@idens_list", InnovatorDataType.String, idenListUsesTemp);
      }

      //Filtering by state
      string extraFilter = $@"
SELECT DISTINCT act.ID                              AS actid, 
                act.NAME                            AS actname, 
                act_asgn_identity.KEYED_NAME        AS assignee_keyed_name, 
                wfl.SOURCE_ID                       AS itemid, 
                wfl.SOURCE_TYPE                     AS itemtypeid, 
                it.NAME                             AS itemname, 
                it.OPEN_ICON                        AS icon, 
                wfl_proc.ID                         AS wflid, 
                wfl_proc.NAME                       AS wflname, 
                act_asgn.ID                         AS assignmentID, 
";
      // The locker's keyed name is fetched by a subquery on the USER table only in non-optimized
      // mode. This is why the info mapper reads aa_locked_by_kn only then.
      if (!action.Optimized)
      {
        extraFilter +=
$@"                it.OPEN_ICON                        AS icon, 
                (SELECT keyed_name 
                 FROM    {db.GetTableName("USER")}
                 WHERE  id = act_asgn.locked_by_id) aa_locked_by_kn, 
";
      }

      extraFilter += $@"                act_asgn.LOCKED_BY_ID               AS aa_locked_by_id 
FROM   {db.GetTableName("WORKFLOW")} wfl 
       INNER JOIN {db.GetTableName("WORKFLOW_PROCESS")} wfl_proc 
         ON wfl.RELATED_ID = wfl_proc.ID 
       INNER JOIN {db.GetTableName("WORKFLOW_PROCESS_ACTIVITY")} wp_act 
         ON wfl_proc.ID = wp_act.SOURCE_ID 
       INNER JOIN {db.GetTableName("ACTIVITY")} act 
         ON wp_act.RELATED_ID = act.ID 
       INNER JOIN {db.GetTableName("ACTIVITY_ASSIGNMENT")} act_asgn 
         ON act.ID = act_asgn.SOURCE_ID
       INNER JOIN {db.GetTableName("IDENTITY")} act_asgn_identity 
         ON act_asgn.RELATED_ID = act_asgn_identity.ID
       INNER JOIN {db.GetTableName("ITEMTYPE")} it 
         ON it.id = wfl.source_type 
WHERE  ( wfl_proc.state = @active_state 
         AND wfl_proc.locked_by_id IS NULL ) 
       AND act_asgn.IS_DISABLED = @false 
       AND act_asgn.closed_on IS NULL 
       AND act.IS_AUTO = @false 
       AND (act_asgn.related_id = @fake_id OR act_asgn.related_id IN ({idenListUsesCte}))
";
      // View modes are matched case-sensitively; any value other than Active, Pending or Both adds
      // no state filter, so activities in every state pass.
      if (string.Equals(action.InBasketViewMode, "Active", StringComparison.Ordinal))
      {
        extraFilter += "       AND act.state = @active_state \r\n";
      }
      else if (string.Equals(action.InBasketViewMode, "Pending", StringComparison.Ordinal))
      {
        extraFilter += "       AND act.state = @pending_state \r\n";
      }
      else if (string.Equals(action.InBasketViewMode, "Both", StringComparison.Ordinal))
      {
        extraFilter += "       AND ( act.state = @pending_state \r\n              OR act.state = @active_state ) \r\n";
      }
      // Sorting by item name, then item id, then activity name keeps the activities of one item
      // together.
      extraFilter += "ORDER  BY itemname, \r\n          itemid, \r\n          actname ";

      return _database.InnDatabase.ExecuteSelectCommand(extraFilter, parms);
    }
  }
}
