/*
 * Validates the custom "impersonate" token grant. It reads username and database from the raw
 * token request and checks them with the user-name validator; no password is involved. On success
 * it issues a grant whose subject is the requested name, whose claims come from the validator's
 * result, and whose identity provider is "local". Any exception, including a missing parameter,
 * becomes an invalid_request error carrying the exception's message.
 */
using IdentityServer4.Models;
using IdentityServer4.Validation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Aras.OAuth.Server.Infrastructure;
using ClaimType = System.Security.Claims.Claim;

namespace Aras.OAuth.Server
{
    internal class ImpersonateGrantValidator : IExtensionGrantValidator
    {
        private readonly IInnovatorUserNameValidator _userNameValidator;

        public ImpersonateGrantValidator(IInnovatorUserNameValidator userNameValidator)
        {
            _userNameValidator = userNameValidator;
        }

        /// <summary>
        /// Clients select this validator by sending this value as grant_type.
        /// </summary>
        public string GrantType => "impersonate";

        public async Task ValidateAsync(ExtensionGrantValidationContext context)
        {
            try
            {
                var userName = GetParameter(context, "username");
                var database = GetParameter(context, "database");

                var userNameValidationContext = new InnovatorUserNameValidationContext
                {
                    UserName = userName,
                    Database = database
                };
                var userValidationResult = await _userNameValidator.ValidateInnovatorUserNameAsync(userNameValidationContext);

                // The subject is the requested name, while the claims carry the validator's
                // returned name and database, which may be spelled differently.
                var subject = userName;
                var claims = new List<ClaimType>()
                {
                    new ClaimType("username", userValidationResult.UserName),
                    new ClaimType("database", userValidationResult.Database)
                };

                context.Result = new GrantValidationResult(
                    subject,
                    GrantType,
                    claims,
                    "local",
                    null);
            }
            catch (Exception e)
            {
                context.Result = new GrantValidationResult(
                    TokenRequestErrors.InvalidRequest,
                    e.Message);
            }
        }

        /// <summary>
        /// An absent or empty parameter throws; for example, a missing database gives "Missing
        /// database parameter.", which ValidateAsync returns as the error text.
        /// </summary>
        private static string GetParameter(ExtensionGrantValidationContext context, string paramName)
        {
            var parameter = context.Request.Raw.Get(paramName);
            if (string.IsNullOrEmpty(parameter))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Missing {0} parameter.", paramName));
            }

            return parameter;
        }
    }
}
