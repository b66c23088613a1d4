/*
 * Loads one LIFE_CYCLE_STATE row by id into a LifeCycleStateInfo. A nested CASE EXISTS adds a
 * computed has_email column: "1" when any STATE_EMAIL row has this state as its source_id,
 * otherwise "0". If no state row matches, the result is null, so callers must expect a missing
 * state.
 */
using Microsoft.VisualBasic.CompilerServices;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.Cache;

namespace Aras.Server.Lifecycle.Cache;

internal sealed class GetLifeCycleStateInfoHandler : IActionHandler<GetLifeCycleStateInfo, LifeCycleStateInfo>
{
    private readonly IInnovatorDatabase _connection;

    public GetLifeCycleStateInfoHandler(IDatabase database)
    {
        _connection = database.InnDatabase;
    }

    public LifeCycleStateInfo Invoke(GetLifeCycleStateInfo action)
    {
        var selectCommand =
            @"SELECT [id], " +
            @"        [name], " +
            @"        [keyed_name], " +
            @"        [state_permission_id], " +
            @"        [source_id], " +
            @"        [set_is_released], " +
            @"        [set_not_lockable], " +
            @"        [item_behavior], " +
            @"        [workflow], " +
            @"        history_template, " +
            @"        ( CASE " +
            @"            WHEN EXISTS(SELECT [id] " +
            @"                        FROM [STATE_EMAIL] " +
            @"                        WHERE  [source_id] = @id) THEN @str_1 " +
            @"            ELSE @str_0 " +
            @"          END ) " +
            @"                        AS [has_email] " +
            @"FROM [LIFE_CYCLE_STATE] "
            + _connection.GetIsolationLevelSqlHintsForCacheQueries(true) + @"WHERE  [id] = @id ";
        
        var param = new InnovatorDBCommandParameterCollection();
        param.Add("@id", InnovatorDataType.Id, action.Id);
        // The "0" and "1" literals are passed as typed parameters rather than written into the
        // SQL. The same @id parameter is used by both the outer query and the STATE_EMAIL
        // subquery.
        param.Add("@str_0", InnovatorDataType.String, "0");
        param.Add("@str_1", InnovatorDataType.String, "1");

        var dataSet = _connection.ExecuteSelectCommand(selectCommand, param);

        // An unknown id returns null instead of throwing.
        if (dataSet.Eof)
        {
            return null;
        }

        var resultId = dataSet.GetValue<string>("id");
        var sourceId = dataSet.GetValue<string>("source_id");
        var name = dataSet.GetValue<string>("name");
        var keyedName = dataSet.GetValue<string>("keyed_name");
        // The Visual Basic Conversions.ToBoolean turns numeric strings into booleans. For example
        // "1" gives true and "0" gives false, which is how the computed has_email flag becomes a
        // bool.
        var setIsReleased = Conversions.ToBoolean(dataSet["set_is_released", false]);
        var setNotLockable = Conversions.ToBoolean(dataSet["set_not_lockable", false]);
        var statePermissionId = dataSet.GetValue<string>("state_permission_id");
        var itemBehaviour = dataSet.GetValue<string>("item_behavior");
        var workflow = dataSet.GetValue<string>("workflow");
        var historyTemplate = dataSet.GetValue<string>("history_template");
        var hasEmail = Conversions.ToBoolean(dataSet["has_email", false]);

        return new
            Aras.Server.Core.LifeCycleStateInfo(resultId, sourceId, name, keyedName, setIsReleased, setNotLockable,
                statePermissionId, itemBehaviour, workflow, historyTemplate, hasEmail);
    }
}
