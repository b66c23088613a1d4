/*
 * Builds the text for the error page from an error id. It loads the stored message through the
 * interaction service and substitutes a localized not-found message when none exists. An empty
 * description is then filled from a localized entry keyed by the OAuth error code. One known
 * English description is also swapped for a localized one.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using IdentityServer4.Models;
using IdentityServer4.Services;
using Microsoft.Extensions.Localization;

namespace Aras.OAuth.Server
{
    internal class ErrorViewModelBuilder : IErrorViewModelBuilder
    {
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IStringLocalizer _stringLocalizer;
        /// <summary>
        /// Authorize-endpoint error codes that have their own localized error.&lt;code&gt; entry;
        /// any other code falls back to the generic request_failed_with_error_code text.
        /// </summary>
        private readonly IEnumerable<string> StandardErrors = new List<string>
        {
            "invalid_request",
            "unauthorized_client",
            "access_denied",
            "unsupported_response_type",
            "invalid_scope",
            "server_error",
            "temporarily_unavailable",
            "interaction_required",
            "login_required",
            "account_selection_required",
            "consent_required",
            "invalid_request_uri",
            "invalid_request_object",
            "request_not_supported",
            "request_uri_not_supported",
            "registration_not_supported",
        };

        public ErrorViewModelBuilder(IIdentityServerInteractionService interaction, IStringLocalizer<ErrorViewModelBuilder> localizer)
        {
            _interaction = interaction;
            _stringLocalizer = localizer;
        }

        public async Task<ErrorViewModel> BuildAsync(string errorId)
        {
            var errorViewModel = new ErrorViewModel();
            ErrorMessage message = await _interaction.GetErrorContextAsync(errorId);

            if (message == null)
            {
                message = new ErrorMessage
                {
                    ErrorDescription = string.Format(CultureInfo.InvariantCulture, _stringLocalizer["error.cannot_find_error_message"], nameof(errorId), errorId),
                };
            }

            if (string.IsNullOrEmpty(message.ErrorDescription))
            {
                // For Error 'access_denied' the lookup key becomes 'error.access_denied'; a null
                // or unknown code takes the else branch.
                if (StandardErrors.Contains(message.Error))
                {
                    string standardErrorDescription = _stringLocalizer[$"error.{message.Error}"];
                    message.ErrorDescription = standardErrorDescription;
                }
                else
                {
                    message.ErrorDescription = string.Format(CultureInfo.InvariantCulture,
                        _stringLocalizer["error.request_failed_with_error_code"], message.Error);
                }
            }

            // This is an exact, case-sensitive match on the English text, and every other
            // description passes through unchanged.
            if (message.ErrorDescription == "Invalid redirect_uri")
            {
                message.ErrorDescription = _stringLocalizer["error.invalid_redirect_uri"];
            }

            errorViewModel.ErrorDescription = message.ErrorDescription;

            return errorViewModel;
        }
    }
}
