using System.Threading.Tasks;

namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Maps validated external identities to Aras login validation results.
/// </summary>
public interface IExternalUserMapper
{
    /// <summary>
    /// Attempts to map an authenticated external identity to an Aras identity.
    /// </summary>
    /// <param name="context">Provides the requested database, the external user, the return URL, and the result to populate.</param>
    /// <returns><c>true</c> when a mapping was applied; otherwise <c>false</c>.</returns>
    Task<bool> TryMapExternalUserAsync(ExternalUserMappingContext context);
}
