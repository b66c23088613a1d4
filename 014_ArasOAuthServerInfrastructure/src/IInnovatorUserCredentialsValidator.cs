using System.Threading.Tasks;

namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Validates Aras user credentials and allows plugins to modify the database and user_name values used after login.
/// </summary>
public interface IInnovatorUserCredentialsValidator
{
    /// <summary>
    /// Validates Aras user_name/password login credentials.
    /// </summary>
    /// <param name="context">Provides access to the user_name, password, and database being used to validate the credentials.</param>
    /// <returns>
    /// A result containing the database and user_name values the OAuth server should use after validation.
    /// </returns>
    Task<InnovatorUserValidationResult> ValidateInnovatorUserCredentialsAsync(InnovatorUserCredentialsValidationContext context);
}
