using System.Security.Claims;

namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Represents the context used when mapping a validated external identity to an Aras identity.
/// </summary>
public class ExternalUserMappingContext
{
    /// <summary>
    /// Gets or sets the database requested for the mapped identity.
    /// </summary>
    public string Database { get; set; }

    /// <summary>
    /// Gets or sets the authenticated external user.
    /// </summary>
    public ClaimsPrincipal ExternalUser { get; set; }

    /// <summary>
    /// Gets or sets the result returned by the mapping operation.
    /// </summary>
    public ExternalUserMappingResult ExternalUserMappingResult { get; set; }

    /// <summary>
    /// Gets or sets the return URL that should be used after the Aras identity has been persisted.
    /// </summary>
    public string ReturnUrl { get; set; }
}
