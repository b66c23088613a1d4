using System.Threading.Tasks;

namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// Validates Aras user names and allows plugins to modify the database and user_name values used after login.
/// </summary>
public interface IInnovatorUserNameValidator
{
    /// <summary>
    /// Validates an Aras user_name value for a specific database.
    /// </summary>
    /// <param name="context">Provides access to the user_name and database being used to validate the name.</param>
    /// <returns>
    /// A result containing the database and user_name values the OAuth server should use after validation.
    /// </returns>
    Task<InnovatorUserValidationResult> ValidateInnovatorUserNameAsync(InnovatorUserNameValidationContext context);
}
