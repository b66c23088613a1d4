/*
 * Reports whether any DiscussionTemplate belongs to the ItemType with the given name.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lorrelin.LorrelinManager;
internal sealed record DoesItemTypeHaveDiscussionTemplate(string Type) : IAction<bool>;

internal sealed class DoesItemTypeHaveDiscussionTemplateHandler : IActionHandler<DoesItemTypeHaveDiscussionTemplate, bool>
{
    private readonly IDatabase _db;

    public DoesItemTypeHaveDiscussionTemplateHandler(IDatabase db)
    {
        _db = db;
    }

    public bool Invoke(DoesItemTypeHaveDiscussionTemplate action)
    {
        string type = action.Type;
        var parameters = new InnovatorDBCommandParameterCollection();
        parameters.Add("@type", InnovatorDataType.String, type);
        // Templates link to their ItemType through source_id, so the join is what allows filtering
        // by type name.
        var dataReader = _db.InnDatabase.ExecuteSelectCommand(
            "SELECT dt.id\n" +
            "FROM innovator.DiscussionTemplate dt INNER JOIN innovator.Itemtype it ON dt.source_id = it.id\n" +
            "WHERE it.name = @type",
            parameters);
        // True if at least one template row matched. The returned ids are ignored.
        return dataReader.HasRows;
    }
}
