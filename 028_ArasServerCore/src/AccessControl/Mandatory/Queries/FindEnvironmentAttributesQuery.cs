/*
 * Reads all environment attributes from the MP_POLICYACCESSENVATTRIBUTE table, ordered by name,
 * and maps each row to an EnvironmentAttributeInfo. The stored data type text is converted to the
 * data type enum on the way. The query instance only supplies its database to the static Read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Reads every environment attribute (mp_PolicyAccessEnvAttribute) from the database, ordered by
/// name; the data type is read from its AML name.
/// </summary>
internal sealed class FindEnvironmentAttributesQuery : IQuery<EmptyContext, IReadOnlyCollection<EnvironmentAttributeInfo>>
{
    /// <summary>
    /// The CRLF pairs only break the SQL text into lines.
    /// </summary>
    private const string EnvironmentAttributesQuery =
        "SELECT [ID], [NAME], [DESCRIPTION], [DATA_TYPE], [GET_VALUE_METHOD]\r\n" +
        "FROM [innovator].[MP_POLICYACCESSENVATTRIBUTE]\r\n" +
        "ORDER BY [NAME]";

    private readonly IDatabase _database;

    public FindEnvironmentAttributesQuery(IDatabase database)
    {
        _database = database;
    }

    public IReadOnlyCollection<EnvironmentAttributeInfo> Ask(EmptyContext context)
    {
        return Read(_database.InnDatabase);
    }

    /// <summary>
    /// Internal and static, so the rows can be read from a database directly, without an instance
    /// of the query.
    /// </summary>
    internal static IReadOnlyCollection<EnvironmentAttributeInfo> Read(InnovatorDatabase database)
    {
        // ToList materializes every row at once, so the caller gets a fixed collection and the
        // query runs once per call.
        return database.ExecuteSelectCommand(EnvironmentAttributesQuery).Enumerate()
            .Select(r => new EnvironmentAttributeInfo(
                r.GetValue<string>("ID"),
                r.GetValue<string>("NAME"),
                r.GetValue<string>("DESCRIPTION"),
                DataTypesConverter.StringToInnDataTypes(r.GetValue<string>("DATA_TYPE")),
                r.GetValue<string>("GET_VALUE_METHOD")))
            .ToList();
    }
}
