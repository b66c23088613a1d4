namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Represents the result of mapping a validated external identity to an Aras identity.
/// </summary>
public class ExternalUserMappingResult : InnovatorUserValidationResult;
