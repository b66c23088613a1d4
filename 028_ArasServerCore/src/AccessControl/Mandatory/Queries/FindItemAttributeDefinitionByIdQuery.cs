using System.Linq;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Reads an item attribute definition by id, as stored; null when there is none or its derived
/// relationship is gone.
/// </summary>
internal sealed class FindItemAttributeDefinitionByIdQuery : IQuery<string, ItemAttributeDefinitionInfo>
{
    private readonly IDatabase _database;

    public FindItemAttributeDefinitionByIdQuery(IDatabase database)
    {
        _database = database;
    }

    public ItemAttributeDefinitionInfo Ask(string context)
    {
        var parameters = new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, context } };
        return FindItemAttributeByIdQuery.Read(_database.InnDatabase, "WHERE def.[ID] = @id", parameters)
            .SelectMany(a => a.AttributeDefinitions)
            .SingleOrDefault();
    }
}
