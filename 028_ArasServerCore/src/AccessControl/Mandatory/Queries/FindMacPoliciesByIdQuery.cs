using System.Linq;
using Aras.IOM;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

internal class FindMacPolicyByIdContext
{
    public string MacPolicyId { get; }

    public FindMacPolicyByIdContext(string macPolicyId)
    {
        MacPolicyId = macPolicyId;
    }
}

/// <summary>
/// Gets one policy with its conditions, controlled types and exempt identities through the server,
/// as the current user sees it; null when the user cannot get it.
/// </summary>
internal sealed class FindMacPoliciesByIdQuery : IQuery<FindMacPolicyByIdContext, MacPolicy>
{
    private readonly Innovator _innovator;
    private readonly MacPolicyMapper _macPolicyMapper;

    public FindMacPoliciesByIdQuery(Innovator innovator, ICacheItemType cacheItemType, ICacheIdentity cacheIdentity)
    {
        _innovator = innovator;
        _macPolicyMapper = new MacPolicyMapper(cacheItemType, cacheIdentity);
    }

    public MacPolicy Ask(FindMacPolicyByIdContext context)
    {
        var policy = _innovator.newItem("mp_MacPolicy", "get");
        policy.setID(context.MacPolicyId);
        policy.addRelationship(_innovator.newItem("mp_MacCondition", "get"));
        policy.addRelationship(_innovator.newItem("mp_MacPolicyControlledType", "get"));
        policy.addRelationship(_innovator.newItem("mp_MacPolicyExemptIdentity", "get"));
        policy = policy.apply();

        return policy.isError() ? null : _macPolicyMapper.Map(policy);
    }
}
