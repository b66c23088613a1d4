/*
 * Fills in JwtBearer validation from TokenValidationOptions. It requires the configured issuer, a
 * signature from the configured certificate, and an audience that is either a required scope name
 * or the issuer's resources address. The configured clock skew is used for lifetime checks.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Linq;

namespace Aras.OAuth.TokenValidation
{
    internal class TokenValidationJwtBearerPostConfigureOptions : IPostConfigureOptions<JwtBearerOptions>
    {
        private readonly TokenValidationOptions _tokenValidationOptions;

        /// <summary>
        /// Repeats the app builder's option checks, because this class can be built from the
        /// container without going through that path.
        /// </summary>
        public TokenValidationJwtBearerPostConfigureOptions(TokenValidationOptions tokenValidationOptions)
        {
            if (tokenValidationOptions == null)
            {
                throw new ArgumentNullException(nameof(tokenValidationOptions));
            }
            if (string.IsNullOrEmpty(tokenValidationOptions.Issuer))
            {
                throw new ArgumentException("Require Issuer option");
            }

            if (tokenValidationOptions.SigningCertificate == null)
            {
                throw new ArgumentException("Require SigningCertificate option");
            }
            _tokenValidationOptions = tokenValidationOptions;
        }

        /// <summary>
        /// The name is ignored, so these settings apply to every JwtBearerOptions instance that is
        /// post-configured.
        /// </summary>
        public void PostConfigure(string? name, JwtBearerOptions jwtBearerOptions)
        {
            // Example: issuer "X" or "X/" both give audience "X/resources".
            string audience = _tokenValidationOptions.Issuer.EndsWith("/", StringComparison.Ordinal)
                ? _tokenValidationOptions.Issuer
                : _tokenValidationOptions.Issuer + "/";
            audience += "resources";

            // A fresh parameters object replaces any validation parameters set earlier on these
            // options.
            jwtBearerOptions.TokenValidationParameters = new TokenValidationParameters()
            {
                ValidateIssuer = true,
                ValidIssuer = _tokenValidationOptions.Issuer,
                IssuerSigningKey = new X509SecurityKey(_tokenValidationOptions.SigningCertificate),
                SaveSigninToken = false,
                ValidateAudience = true,
                // The OAuth server (013) names a token's audience after the API resource of its scope.
                ValidAudiences = (_tokenValidationOptions.RequiredScopes ?? Enumerable.Empty<RequiredScope>()).Select(scope => scope.Name).Append(audience),
                ClockSkew = _tokenValidationOptions.ClockSkew
            };
        }
    }
}
