namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Represents the database and user_name values resulting from validating an Aras login.
/// </summary>
public class InnovatorUserValidationResult
{
    /// <summary>
    /// Gets or sets the AML database that validated the supplied user_name.
    /// </summary>
    public string Database { get; set; }
    /// <summary>
    /// Gets or sets the validated user_name value.
    /// </summary>
    public string UserName { get; set; }
}
