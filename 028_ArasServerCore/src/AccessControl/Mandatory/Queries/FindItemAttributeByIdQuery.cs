using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.AccessControl.Domain;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Reads an item attribute (ac_PolicyAccessItemAttribute) by id, with its definitions
/// (ac_PolicyAccessAttrDefinition) and the derived relationship each of them names; null when there
/// is no such attribute.
/// </summary>
internal sealed class FindItemAttributeByIdQuery : IQuery<string, ItemAttributeInfo>
{
    private const string ItemAttributesQuery =
        "SELECT attr.[ID], attr.[NAME], attr.[DATA_TYPE], def.[ID] AS [DEFINITION_ID], def.[PROPERTY_NAME],\r\n" +
        "\tdr.[ID] AS [DR_RELATIONSHIP_ID], dr.[IMPLEMENTATION_QUERY], dr.[DEPARTURE_ITEMTYPE_ID], dr.[DESTINATION_ITEMTYPE_ID]\r\n" +
        "FROM [innovator].[AC_POLICYACCESSITEMATTRIBUTE] attr\r\n" +
        "LEFT JOIN [innovator].[AC_POLICYACCESSATTRDEFINITION] def ON def.[SOURCE_ID] = attr.[ID]\r\n" +
        "LEFT JOIN [innovator].[DR_RELATIONSHIP] dr ON dr.[ID] = def.[DR_RELATIONSHIP_ID]\r\n";

    private readonly IDatabase _database;

    public FindItemAttributeByIdQuery(IDatabase database)
    {
        _database = database;
    }

    public ItemAttributeInfo Ask(string context)
    {
        var parameters = new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, context } };
        return Read(_database.InnDatabase, "WHERE attr.[ID] = @id", parameters).SingleOrDefault();
    }

    /// <summary>
    /// The item attributes the where clause keeps, each with its definitions; a definition whose
    /// derived relationship is gone is left out. The data type is read from its AML name.
    /// </summary>
    internal static IReadOnlyCollection<ItemAttributeInfo> Read(InnovatorDatabase database, string whereClause,
        InnovatorDBCommandParameterCollection parameters)
    {
        var rows = database.ExecuteSelectCommand(ItemAttributesQuery + whereClause, parameters).Enumerate()
            .Select(r => new
            {
                Id = r.GetValue<string>("ID"),
                Name = r.GetValue<string>("NAME"),
                Type = DataTypesConverter.StringToInnDataTypes(r.GetValue<string>("DATA_TYPE")),
                Definition = r.GetValue<string>("DR_RELATIONSHIP_ID") == null
                    ? null
                    : new ItemAttributeDefinitionInfo(
                        r.GetValue<string>("DEFINITION_ID"),
                        r.GetValue<string>("DEPARTURE_ITEMTYPE_ID"),
                        new DerivedRelationshipInfo(
                            r.GetValue<string>("DR_RELATIONSHIP_ID"),
                            r.GetValue<string>("IMPLEMENTATION_QUERY"),
                            r.GetValue<string>("DEPARTURE_ITEMTYPE_ID"),
                            r.GetValue<string>("DESTINATION_ITEMTYPE_ID")),
                        r.GetValue<string>("PROPERTY_NAME")),
            })
            .ToList();

        return rows
            .GroupBy(r => r.Id, GuidModuleInternal.EqualityComparer)
            .Select(g => new ItemAttributeInfo(g.Key, g.First().Name, g.First().Type,
                g.Where(r => r.Definition != null).Select(r => r.Definition).ToList()))
            .ToList();
    }
}
