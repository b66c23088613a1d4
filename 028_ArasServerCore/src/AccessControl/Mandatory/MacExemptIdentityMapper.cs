/*
 * Turns one exempt-identity row into an IdentityInfo by reading its RELATED_ID column, with
 * string.Empty as the indexer's second argument, and passing that value as is to the identity
 * cache lookup by id.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class MacExemptIdentityMapper
{
    private readonly ICacheIdentity _cacheIdentity;

    public MacExemptIdentityMapper(ICacheIdentity cacheIdentity)
    {
        _cacheIdentity = cacheIdentity;
    }

    public IdentityInfo Map(IInnovatorDataSet macExemptIdentityDataSet)
    {
        var identityId = (string)macExemptIdentityDataSet["RELATED_ID", string.Empty];

        return _cacheIdentity.GetIdentityInfo(CriteriaType.Id, identityId);
    }
}
