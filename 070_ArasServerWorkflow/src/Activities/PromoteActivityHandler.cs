/*
 * Promotes an activity to a new state in two steps. It first stamps the activity row's active or
 * closed date with the current UTC time through direct SQL. It then asks the lifecycle promotion
 * action to move the Activity item to the target state.
 */
using System;

using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;
using Aras.Server.Workflow.Abstractions.Internal.Activities;

namespace Aras.Server.Workflow.Activities;

internal sealed class PromoteActivityHandler : Mediator.IActionHandler<PromoteActivity>
{
    private readonly IInnovatorDatabase _connection;
    private readonly Mediator.IActionProcessor _actionProcessor;

    public PromoteActivityHandler(IDatabase db, Mediator.IActionProcessor actionProcessor)
    {
        _connection = db.InnDatabase;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(PromoteActivity action)
    {
        Invoke(action.ActivityId, action.ToState);
    }

    private void Invoke(string activityId, string toState)
    {
        static bool StringEquals(string a, string b) => string.Equals(a, b, StringComparison.Ordinal);

        // Only an exact, case-sensitive "Active" sets active_date; any other state, for example
        // "Closed" or "active", sets closed_date.
        string dateColumn = StringEquals(toState, "Active") ? "[active_date]" : "[closed_date]";
        string cmd = $" UPDATE {_connection.GetTableName("Activity")} SET {dateColumn} = @utcNow " +
                     $" WHERE [id] = @activity_id";

        var parameters = new InnovatorDBCommandParameterCollection
        {
            { "@utcNow", InnovatorDataType.Date, DateTime.UtcNow },
            { "@activity_id", InnovatorDataType.Text, activityId },
        };

        // The affected row count is discarded, so an unknown id updates nothing but still goes on
        // to the promotion call.
        _ = _connection.ExecuteSQL(cmd, parameters);
        _actionProcessor.Process(
            new PromoteItemByIdList("Activity", activityId, toState, null)
            );
    }
}
