/*
 * Loads the MAC policies in a given state: one SELECT over MP_MACPOLICY returns the policy rows,
 * and each row is mapped by a mapper wired with the condition, controlled-type and exempt-identity
 * queries, all sharing one database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

internal class FindMacPoliciesByStateContext
{
    public string State { get; }

    public FindMacPoliciesByStateContext(string state)
    {
        State = state;
    }
}

internal sealed class SqlFindMacPoliciesByStateQuery : IQuery<FindMacPoliciesByStateContext, IReadOnlyCollection<MacPolicy>>
{
    /// <summary>
    /// There is no ORDER BY, so the order of returned policies is whatever the database gives.
    /// </summary>
    public const string FindMacPoliciesByStateQuery =
        "SELECT [ID]\r\n" +
        "\t,[CAN_DELETE]\r\n" +
        "\t,[CAN_DISCOVER]\r\n" +
        "\t,[CAN_GET]\r\n" +
        "\t,[CAN_UPDATE]\r\n" +
        "\t,[DESCRIPTION]\r\n" +
        "\t,[SHOW_PERMISSIONS_WARNING]\r\n" +
        "\t,[NAME]\r\n" +
        "FROM [innovator].[MP_MACPOLICY]\r\n" +
        "WHERE [STATE] = @state";

    private readonly IDatabase _database;
    private readonly DataSetMacPolicyMapper _macPolicyMapper;

    public SqlFindMacPoliciesByStateQuery(
        IDatabase database,
        ICacheItemType cacheItemType,
        ICacheIdentity cacheIdentity)
    {
        _database = database;
        // The three sub-queries are created here and handed to the mapper; this class keeps no
        // other reference to them.
        _macPolicyMapper = new DataSetMacPolicyMapper(
            new SqlFindMacConditionsByMacPolicyQuery(_database),
            new SqlFindMacControlledItemsByMacPolicyQuery(_database, cacheItemType),
            new SqlFindMacExemptIdentitiesByMacPolicyQuery(_database, cacheIdentity));
    }

    public IReadOnlyCollection<MacPolicy> Ask(FindMacPoliciesByStateContext context)
    {
        // Fails fast on a null context before any database work.
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        var commandParameters = new InnovatorDBCommandParameterCollection();

        commandParameters.Add("@state", InnovatorDataType.String, context.State);

        // ToList forces every row to be read and mapped before the method returns.
        return _database.InnDatabase
            .ExecuteSelectCommand(FindMacPoliciesByStateQuery, commandParameters)
            .Enumerate()
            .Select(_macPolicyMapper.Map)
            .ToList();
    }
}
