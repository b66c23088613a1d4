/*
 * Reports whether a DiscussionDefinition row exists for a given item type name and item config id.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lorrelin.LorrelinManager;
internal sealed record DoesItemHaveDiscussionDefinition(string Type, string ConfigId) : IAction<bool>;

internal sealed class DoesItemHaveDiscussionDefinitionHandler : IActionHandler<DoesItemHaveDiscussionDefinition, bool>
{
    private readonly IDatabase _db;

    public DoesItemHaveDiscussionDefinitionHandler(IDatabase db)
    {
        _db = db;
    }

    public bool Invoke(DoesItemHaveDiscussionDefinition action)
    {
        string type = action.Type;
        string configId = action.ConfigId;
        var parameters = new InnovatorDBCommandParameterCollection();
        parameters.Add("@type", InnovatorDataType.String, type);
        // The config id is bound with the Id data type, and the type name as a string. Both values
        // are passed as parameters, not spliced into the SQL.
        parameters.Add("@configId", InnovatorDataType.Id, configId);
        var dataReader = _db.InnDatabase.ExecuteSelectCommand(
            "SELECT id\n" +
            "FROM innovator.DiscussionDefinition\n" +
            "WHERE item_config_id = @configId AND item_type_name = @type",
            parameters);
        // Only the presence of rows is used. The selected ids are never read.
        return dataReader.HasRows;
    }
}
