using System;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Finds a cached environment attribute by its name, in any case; null when there is none, which
/// the callers report in their own words.
/// </summary>
internal sealed class FindEnvironmentAttributeByNameQuery : IQuery<FindEnvironmentAttributeByNameContext, EnvironmentAttributeInfo>
{
    private readonly ICachePermissions _cachePermissions;

    public FindEnvironmentAttributeByNameQuery(ICachePermissions cachePermissions, IErrorLookup errorLookup)
    {
        _cachePermissions = cachePermissions;
    }

    public EnvironmentAttributeInfo Ask(FindEnvironmentAttributeByNameContext context)
    {
        return _cachePermissions.GetEnvironmentAttributes()
            .FirstOrDefault(a => string.Equals(a.Name, context.Name, StringComparison.OrdinalIgnoreCase));
    }
}
