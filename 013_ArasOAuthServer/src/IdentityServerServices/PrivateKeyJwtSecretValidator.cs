/*
 * Validates a client assertion in steps. It rejects anything but a JWT bearer credential, turns
 * every base64 X.509 certificate secret into a signing key, validates the token with the client id
 * as issuer and two accepted audiences, and then requires the subject to equal the client id.
 * Every failure returns the same unsuccessful result, and the cause is logged where one is known.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using IdentityServer4;
using IdentityServer4.Extensions;
using IdentityServer4.Models;
using IdentityServer4.Validation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace Aras.OAuth.Server.IdentityServerServices
{
    /// <summary>
    /// Checks a client assertion (a JWT signed with the client's certificate) against the client's
    /// certificate secrets. Its audience may be this server's issuer id, which the product's
    /// clients put there, or the token endpoint.
    /// </summary>
    internal class PrivateKeyJwtSecretValidator : ISecretValidator
    {
        private readonly IHttpContextAccessor _contextAccessor;
        private readonly ILogger _logger;

        public PrivateKeyJwtSecretValidator(IHttpContextAccessor contextAccessor, ILogger<PrivateKeyJwtSecretValidator> logger)
        {
            _contextAccessor = contextAccessor;
            _logger = logger;
        }

        public Task<SecretValidationResult> ValidateAsync(IEnumerable<Secret> secrets, ParsedSecret parsedSecret)
        {
            var fail = new SecretValidationResult { Success = false };
            // A JwtBearer secret whose credential is not a string fails here as well.
            if (parsedSecret.Type != IdentityServerConstants.ParsedSecretTypes.JwtBearer || !(parsedSecret.Credential is string jwt))
            {
                return Task.FromResult(fail);
            }

            // A key is built from every certificate secret, so a token signed by any one of them
            // passes.
            var keys = secrets
                .Where(secret => secret.Type == IdentityServerConstants.SecretTypes.X509CertificateBase64)
                .Select(secret => (SecurityKey)new X509SecurityKey(X509CertificateLoader.LoadCertificate(Convert.FromBase64String(secret.Value))))
                .ToList();
            if (keys.Count == 0)
            {
                _logger.LogError("There are no certificates available to validate client assertion.");
                return Task.FromResult(fail);
            }

            // EnsureTrailingSlash puts exactly one slash before connect/token, whether or not the
            // issuer already ends in one.
            var issuer = _contextAccessor.HttpContext.GetIdentityServerIssuerUri();
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKeys = keys,
                ValidateIssuerSigningKey = true,
                ValidIssuer = parsedSecret.Id,
                ValidAudiences = new[] { issuer, issuer.EnsureTrailingSlash() + "connect/token" },
                RequireSignedTokens = true,
                RequireExpirationTime = true,
            };

            try
            {
                // ValidateToken throws on a bad signature, issuer, audience or lifetime, and the
                // catch below turns that into a failure.
                new JwtSecurityTokenHandler().ValidateToken(jwt, parameters, out var token);
                // The client authenticates as itself: subject and issuer are both its id.
                if (((JwtSecurityToken)token).Subject != parsedSecret.Id)
                {
                    _logger.LogError("Both 'sub' and 'iss' in the client assertion token must have a value of client_id.");
                    return Task.FromResult(fail);
                }

                return Task.FromResult(new SecretValidationResult { Success = true });
            }
            catch (Exception exception)
            {
                // Any exception from validation becomes an unsuccessful result after it is logged.
                _logger.LogError(exception, "JWT token validation error");
                return Task.FromResult(fail);
            }
        }
    }
}
