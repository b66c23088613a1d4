/*
 * Looks up the identities exempted from one MAC policy: it binds the policy id, reads related ids
 * from MP_MACPOLICYEXEMPTIDENTITY in [ID] order, and maps each through an identity-cache-backed
 * mapper into a list.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Immutable holder of the policy id for the exempt-identity lookup.
/// </summary>
internal class FindMacExemptIdentitiesByMacPolicyContext
{
    public string MacPolicyId { get; }

    public FindMacExemptIdentitiesByMacPolicyContext(string macPolicyId)
    {
        MacPolicyId = macPolicyId;
    }
}

internal sealed class SqlFindMacExemptIdentitiesByMacPolicyQuery : IQuery<FindMacExemptIdentitiesByMacPolicyContext, IReadOnlyCollection<IdentityInfo>>
{
    private const string FindMacConditionsByMacPolicyQuery =
        "SELECT [RELATED_ID]\r\n" +
        "FROM [innovator].[MP_MACPOLICYEXEMPTIDENTITY]\r\n" +
        "WHERE [SOURCE_ID] = @macpolicyid\r\n" +
        "ORDER BY [ID]";

    private readonly IDatabase _database;
    private readonly MacExemptIdentityMapper _macExemptIdentityMapper;

    public SqlFindMacExemptIdentitiesByMacPolicyQuery(IDatabase database, ICacheIdentity cacheIdentity)
    {
        _database = database;
        // One mapper per query instance, wrapping the identity cache passed in.
        _macExemptIdentityMapper = new MacExemptIdentityMapper(cacheIdentity);
    }

    public IReadOnlyCollection<IdentityInfo> Ask(FindMacExemptIdentitiesByMacPolicyContext context)
    {
        var commandParameters = new InnovatorDBCommandParameterCollection();

        commandParameters.Add("@macpolicyid", InnovatorDataType.String, context.MacPolicyId);

        // A policy with no exempt rows yields an empty list rather than null.
        return _database.InnDatabase
            .ExecuteSelectCommand(FindMacConditionsByMacPolicyQuery, commandParameters)
            .Enumerate()
            .Select(_macExemptIdentityMapper.Map)
            .ToList();
    }
}
