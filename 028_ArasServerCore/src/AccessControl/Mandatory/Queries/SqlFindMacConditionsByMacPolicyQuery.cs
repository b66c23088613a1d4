/*
 * Defines parameter holders and two SQL queries keyed by a MAC policy id: one returns the policy's
 * conditions, the other the item types it controls. Each query binds the id as a parameter,
 * selects rows whose SOURCE_ID matches, maps every row to a result object and returns a list
 * ordered by [ID].
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Carries the policy id passed to SqlFindMacConditionsByMacPolicyQuery.Ask.
/// </summary>
internal class FindMacConditionsByMacPolicyContext
{
    public string MacPolicyId { get; }

    public FindMacConditionsByMacPolicyContext(string macPolicyId)
    {
        MacPolicyId = macPolicyId;
    }
}

/// <summary>
/// Resolves the controlled item types of one policy from its MP_MACPOLICYCONTROLLEDTYPE rows.
/// </summary>
internal sealed class SqlFindMacControlledItemsByMacPolicyQuery : IQuery<FindMacControlledItemsByMacPolicyContext, IReadOnlyCollection<ItemTypeInfo>>
{
    /// <summary>
    /// Selects the RELATED_ID of each controlled-type row for the policy; ORDER BY [ID] keeps the
    /// result order stable across calls.
    /// </summary>
    public const string FindMacConditionsByMacPolicyQuery =
        "SELECT [RELATED_ID]\r\n" +
        "FROM [innovator].[MP_MACPOLICYCONTROLLEDTYPE]\r\n" +
        "WHERE [SOURCE_ID] = @macpolicyid\r\n" +
        "ORDER BY [ID]";

    private readonly IDatabase _database;
    private readonly MacControlledItemTypeMapper _macControlledItemTypeMapper;

    public SqlFindMacControlledItemsByMacPolicyQuery(IDatabase database, ICacheItemType cacheItemType)
    {
        _database = database;
        // The mapper is built once here with the item type cache and reused for every row.
        _macControlledItemTypeMapper = new MacControlledItemTypeMapper(cacheItemType);
    }

    public IReadOnlyCollection<ItemTypeInfo> Ask(FindMacControlledItemsByMacPolicyContext context)
    {
        var commandParameters = new InnovatorDBCommandParameterCollection();

        // Binding the id as a parameter keeps its value out of the SQL text.
        commandParameters.Add("@macpolicyid", InnovatorDataType.String, context.MacPolicyId);

        // ToList runs the query and maps all rows before returning, so nothing is deferred to the
        // caller's enumeration.
        return _database.InnDatabase
            .ExecuteSelectCommand(FindMacConditionsByMacPolicyQuery, commandParameters)
            .Enumerate()
            .Select(_macControlledItemTypeMapper.Map)
            .ToList();
    }
}

internal class FindMacControlledItemsByMacPolicyContext
{
    public string MacPolicyId { get; }

    public FindMacControlledItemsByMacPolicyContext(string macPolicyId)
    {
        MacPolicyId = macPolicyId;
    }
}

/// <summary>
/// Returns the conditions of one policy, in ascending [ID] order; a policy with none yields an
/// empty list.
/// </summary>
internal sealed class SqlFindMacConditionsByMacPolicyQuery : IQuery<FindMacConditionsByMacPolicyContext, IReadOnlyCollection<MacCondition>>
{
    private const string FindMacConditionsQuery =
        "SELECT [ID], [REF_ID], [NAME], [DESCRIPTION], [CONDITION_XML]\r\n" +
        "FROM [innovator].[MP_MACCONDITION]\r\n" +
        "WHERE [SOURCE_ID] = @macpolicyid\r\n" +
        "ORDER BY [ID]";

    private readonly IDatabase _database;

    public SqlFindMacConditionsByMacPolicyQuery(IDatabase database)
    {
        _database = database;
    }

    public IReadOnlyCollection<MacCondition> Ask(FindMacConditionsByMacPolicyContext context)
    {
        var commandParameters = new InnovatorDBCommandParameterCollection();

        commandParameters.Add("@macpolicyid", InnovatorDataType.String, context.MacPolicyId);

        return _database.InnDatabase
            .ExecuteSelectCommand(FindMacConditionsQuery, commandParameters)
            .Enumerate()
            .Select(MacConditionMapper.Map)
            .ToList();
    }
}
