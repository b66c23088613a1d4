/*
 * Handles the resource-owner password grant. It reads the required database parameter from the raw
 * token request and checks the user's credentials through the injected validator. On success it
 * issues a grant whose subject is the validated user name, with username and database claims.
 * Failures are turned into an error result on the context instead of being thrown:
 * OAuthServerException keeps its own error code, and any other exception becomes invalid_grant.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IdentityServer4.Models;
using IdentityServer4.Validation;
using Aras.OAuth.Model.Exceptions;
using Aras.OAuth.Server.Infrastructure;

namespace Aras.OAuth.Server
{
    internal class ResourceOwnerPasswordValidator : IResourceOwnerPasswordValidator
    {
        private readonly IInnovatorUserCredentialsValidator _userCredentialsValidator;

        public ResourceOwnerPasswordValidator(IInnovatorUserCredentialsValidator userCredentialsValidator)
        {
            _userCredentialsValidator = userCredentialsValidator;
        }

        public async System.Threading.Tasks.Task ValidateAsync(ResourceOwnerPasswordValidationContext context)
        {
            try
            {
                // A missing or empty database throws ArgumentException, which the general catch
                // turns into invalid_grant with the description "Missing database parameter.".
                var database = GetParameter(context, "database");
                var userCredentialsValidationContext = new InnovatorUserCredentialsValidationContext
                {
                    UserName = context.UserName,
                    Database = database,
                    Password = context.Password,
                };

                var result = await _userCredentialsValidator.ValidateInnovatorUserCredentialsAsync(userCredentialsValidationContext);

                // The subject and the claims carry the values returned by the validator.
                var sub = result.UserName;
                var claims = new List<System.Security.Claims.Claim>
                {
                    new System.Security.Claims.Claim("username", result.UserName),
                    new System.Security.Claims.Claim("database", result.Database),
                };
                // Records "password" as the authentication method.
                context.Result = new GrantValidationResult(sub, "password", claims);
            }
            catch (OAuthServerException ex)
            {
                // Domain errors carry their own error code and message into the token error
                // response.
                context.Result = new GrantValidationResult
                {
                    IsError = true,
                    Error = ex.ErrorCode,
                    ErrorDescription = ex.Message
                };
            }
            catch (Exception ex)
            {
                // Any other failure, such as an HTTP error during authentication, reports
                // invalid_grant with the exception message as the description.
                context.Result = new GrantValidationResult(TokenRequestErrors.InvalidGrant, ex.Message);
            }
        }

        private static string GetParameter(ResourceOwnerPasswordValidationContext context, string paramName)
        {
            // Reads from the raw parameters of the token request, so the client must send a
            // database field alongside the username and password.
            var value = context.Request.Raw.Get(paramName);
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Missing {0} parameter.", paramName));
            }

            return value;
        }
    }
}
