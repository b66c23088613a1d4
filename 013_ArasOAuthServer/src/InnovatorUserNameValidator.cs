/*
 * Accepts any user name and database without a check, wrapping the given values in an already
 * completed result.
 */
using System.Threading.Tasks;
using Aras.OAuth.Server.Infrastructure;

namespace Aras.OAuth.Server
{
    internal class InnovatorUserNameValidator : IInnovatorUserNameValidator
    {
        public Task<InnovatorUserValidationResult> ValidateInnovatorUserNameAsync(InnovatorUserNameValidationContext context)
        {
            var result = new InnovatorUserValidationResult
            {
                Database = context.Database,
                UserName = context.UserName
            };

            return Task.FromResult(result);
        }
    }
}
