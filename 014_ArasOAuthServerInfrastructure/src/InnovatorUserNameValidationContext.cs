namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Represents the AML database and user name being validated.
/// </summary>
public class InnovatorUserNameValidationContext
{
    /// <summary>
    /// Gets or sets the AML database containing the user being validated.
    /// </summary>
    public string Database { get; set; }

    /// <summary>
    /// Gets or sets the user_name value being validated.
    /// </summary>
    public string UserName { get; set; }
}
