/*
 * Validates a user's name and password for a database by delegating to the authenticate service,
 * then echoes the name and database back as the result.
 */
using System.Threading.Tasks;
using Aras.OAuth.Server.Infrastructure;

namespace Aras.OAuth.Server
{
    internal class InnovatorUserCredentialsValidator : IInnovatorUserCredentialsValidator
    {
        private readonly IAuthenticateService _authenticateService;
        public InnovatorUserCredentialsValidator(IAuthenticateService authenticateService)
        {
            _authenticateService = authenticateService;
        }

        public virtual async Task<InnovatorUserValidationResult> ValidateInnovatorUserCredentialsAsync(
            InnovatorUserCredentialsValidationContext context)
        {
            // The context's Password goes unchanged into the passwordHash parameter. Any exception
            // propagates, so the result below is built only after authentication returns normally.
            await _authenticateService.AuthenticateAsync(context.UserName, context.Password, context.Database);

            var result = new InnovatorUserValidationResult
            {
                Database = context.Database,
                UserName = context.UserName
            };
            return result;
        }
    }
}
