/*
 * Looks up one environment attribute in the permissions cache by the id carried in its context,
 * comparing ids with the module's GUID comparer.
 */
using System.Linq;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

internal class FindEnvironmentAttributeByIdContext
{
    public string Id { get; }

    public FindEnvironmentAttributeByIdContext(string id)
    {
        Id = id;
    }
}

/// <summary>Finds a cached environment attribute by its id; null when there is none.</summary>
internal sealed class FindEnvironmentAttributeByIdQuery : IQuery<FindEnvironmentAttributeByIdContext, EnvironmentAttributeInfo>
{
    private readonly ICachePermissions _cachePermissions;

    public FindEnvironmentAttributeByIdQuery(ICachePermissions cachePermissions)
    {
        _cachePermissions = cachePermissions;
    }

    public EnvironmentAttributeInfo Ask(FindEnvironmentAttributeByIdContext context)
    {
        // Linear scan over the cached list: the first match wins, and null comes back when none
        // matches.
        return _cachePermissions.GetEnvironmentAttributes()
            .FirstOrDefault(a => GuidModuleInternal.EqualityComparer.Equals(a.Id, context.Id));
    }
}
