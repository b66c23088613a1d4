/*
 * Builds and runs one SELECT over the listed instances of the given item type, keeping only their
 * current versions. For each instance it finds the life cycle transitions that leave its current
 * state and are tied to the activity for the event. It returns the instance id, the name of the
 * transition's target state and the transition's role.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution.DataAccess;

namespace Aras.Server.Workflow.Activities.Promotions.Execution.DataAccess
{
	internal sealed class GetPromotionTargetsDataSetHandler : IActionHandler<GetPromotionTargetsDataSet, IInnovatorDataSet>
	{
		private readonly IDatabase _database;
		private readonly IErrorLookup _errorLookup;
		public GetPromotionTargetsDataSetHandler(IDatabase database, IErrorLookup errorLookup)
		{
			_database = database;
			_errorLookup = errorLookup;
		}
		public IInnovatorDataSet Invoke(GetPromotionTargetsDataSet action)
		{
			var db = _database.InnDatabase;

			// The criteria parameter is named @instance_id, keeping it apart from @id, which below
			// holds the activity id.
			var instanceCriteria = new ItemCriteria(_errorLookup, "[instance].id", action.Ids)
			{
				ParamName = "@instance_id"
			};

			// Only the instance table depends on the action, through its item type; the other
			// three table names are fixed.
			var instanceTableName = db.GetTableName(action.ItemType);
			var activityTransitionTableName = db.GetTableName("ACTIVITY_TRANSITION");
			var lifecycleStateTableName = db.GetTableName("LIFE_CYCLE_STATE");
			var lifecycleTransitionTableName = db.GetTableName("LIFE_CYCLE_TRANSITION");

			// An instance yields one row per matching transition, so one id appears more than once
			// if several transitions from its state are tied to the same activity and event.
			var strSQL = $"SELECT instance.id id, \r\n" +
						 $"       lcs.name    target_state, \r\n" +
						 $"       lct.role    role \r\n" +
						 $"FROM   {instanceTableName} instance \r\n" +
						 $"       INNER JOIN {lifecycleTransitionTableName} lct \r\n" +
						 $"         ON instance.current_state = lct.from_state \r\n" +
						 $"       INNER JOIN {activityTransitionTableName} AT \r\n" +
						 $"         ON AT.related_id = lct.id \r\n" +
						 $"       INNER JOIN {lifecycleStateTableName} lcs \r\n" +
						 $"         ON lcs.id = lct.to_state \r\n" +
						 $"WHERE  instance.is_current = @is_current \r\n" +
						 $"       AND AT.controlled_itemtype = @type_id \r\n" +
						 $"       AND AT.source_id = @id \r\n" +
						 $"       AND AT.event = @name \r\n" +
						 $"       AND {instanceCriteria.SqlClause}";

			var dbParameters = new InnovatorDBCommandParameterCollection();
			dbParameters.Add(instanceCriteria);
			dbParameters.Add("@id", InnovatorDataType.Id, action.ActivityId);
			dbParameters.Add("@type_id", InnovatorDataType.Id, action.TypeId);
			dbParameters.Add("@name", InnovatorDataType.String, action.EventName);
			// Binding is_current to a Boolean "1" restricts the match to current versions of the
			// instances.
			dbParameters.Add("@is_current", InnovatorDataType.Boolean, "1");

			return db.ExecuteSelectCommand(strSQL, dbParameters);
		}
	}
}
