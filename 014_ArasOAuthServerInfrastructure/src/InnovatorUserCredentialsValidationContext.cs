namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Represents the AML database and username/password pair being validated.
/// </summary>
public class InnovatorUserCredentialsValidationContext
{
    /// <summary>
    /// Gets or sets the AML database containing the user referenced by the login credentials.
    /// </summary>
    public string Database { get; set; }

    /// <summary>
    /// Gets or sets the password value being validated.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Gets or sets the user_name value being validated.
    /// </summary>
    public string UserName { get; set; }
}
