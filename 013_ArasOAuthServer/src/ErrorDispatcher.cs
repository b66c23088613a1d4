/*
 * Turns an error during sign-in into a redirect. It first resolves the authorization request
 * behind returnUrl. For silent requests or the IOMApp client, it sends the error straight back to
 * the client's redirect URI as an OAuth error query. Otherwise it stores the description in the
 * error message store and redirects to the account login or home error action, carrying the stored
 * id that ErrorViewModelBuilder later resolves.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using IdentityServer4.Models;
using IdentityServer4.Stores;
using IdentityServer4.Services;

namespace Aras.OAuth.Server
{
    internal class ErrorDispatcher : IErrorDispatcher
    {
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IMessageStore<ErrorMessage> _errorMessageStore;

        public ErrorDispatcher(IIdentityServerInteractionService interaction, IMessageStore<ErrorMessage> errorMessageStore)
        {
            _interaction = interaction;
            _errorMessageStore = errorMessageStore;
        }

        public async Task<ActionResult> DispatchError(Controller controller, string action, string error, string returnUrl)
        {
            AuthorizationRequest authorizationRequest = await _interaction.GetAuthorizationContextAsync(returnUrl);
            // authorizationRequest is used without a null check, so returnUrl has to resolve to a
            // live authorization request before this point.
            if (action == "silent" || authorizationRequest.ClientId == "IOMApp")
            {
                var parameters = new Dictionary<string, string>()
                {
                    {"error", "invalid_request"},
                    {"error_description", error},
                };
                // QueryString.Create URL-encodes the pairs and adds the leading '?', giving for
                // example ...?error=invalid_request&error_description=Bad%20input.
                string url = authorizationRequest.RedirectUri + QueryString.Create(parameters);
                return controller.Redirect(url);
            }

            string errorId = await GetErrorId(error);
            if (action == "login")
            {
                return controller.RedirectToAction(action, "account", new { returnUrl, errorId });
            }
            else if (action == "error")
            {
                const string ControllerName = "home";
                return controller.RedirectToAction(action, ControllerName, new { errorId });
            }
            else
            {
                // Any other action value, for example 'consent', ends in this exception.
                throw new System.NotSupportedException(
                    string.Format(CultureInfo.InvariantCulture, "Action '{0}' is not supported.", action));
            }
        }


        private Task<string> GetErrorId(string error)
        {
            var errorMessage = new ErrorMessage { ErrorDescription = error };
            // WriteAsync returns the id under which the message was stored, and that id is what
            // both redirects carry as errorId.
            return _errorMessageStore.WriteAsync(new Message<ErrorMessage>(errorMessage, System.DateTime.UtcNow));
        }

    }
}
