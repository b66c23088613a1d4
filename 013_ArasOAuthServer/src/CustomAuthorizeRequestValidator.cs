/*
 * Runs while an authorize request is validated and copies the prompt, database and
 * authentication_type query parameters into the request's acr values as key/value entries, which
 * LoginViewModelBuilder later reads back. The prompt is also stored under a separate raw key so a
 * pass without prompt can still recover it.
 */
using System.Threading.Tasks;
using IdentityServer4.Validation;

namespace Aras.OAuth.Server
{
    internal class CustomAuthorizeRequestValidator : ICustomAuthorizeRequestValidator
    {
        private const string PreservedPrompt = "_prompt";

        public Task ValidateAsync(CustomAuthorizeRequestValidationContext context)
        {
            ValidatedAuthorizeRequest request = context.Result.ValidatedRequest;

            BypassPromptMode(request);

            TryAddAcrValue(request, "database");

            TryAddAcrValue(request, "authentication_type");

            // Always reports success, because this validator only adds to the request and never
            // rejects it.
            context.Result = new AuthorizeRequestValidationResult(request) { IsError = false };
            return Task.CompletedTask;
        }

        private static void BypassPromptMode(ValidatedAuthorizeRequest request)
        {
            string prompt = request.Raw["prompt"];
            if (!string.IsNullOrEmpty(prompt))
            {
                // Keeps a copy under _prompt so that a later validation of the same raw parameters
                // without prompt still finds it in the else branch.
                request.Raw[PreservedPrompt] = prompt;
            }
            else
            {
                prompt = request.Raw[PreservedPrompt];
            }

            if (!string.IsNullOrEmpty(prompt))
            {
                var acr = new AcrValue("prompt", prompt);
                request.AuthenticationContextReferenceClasses.Add(acr.ToString());
            }
        }

        private static void TryAddAcrValue(ValidatedAuthorizeRequest request, string paramName)
        {
            string paramValue = request.Raw[paramName];
            if (!string.IsNullOrEmpty(paramValue))
            {
                var acr = new AcrValue(paramName, paramValue);
                request.AuthenticationContextReferenceClasses.Add(acr.ToString());
            }
        }
    }
}
