/*
 * Builds a fresh client-assertion JWT on each call from the configured client id, audience,
 * lifetime and certificate. The caller sends it alongside the AssertionType value.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;

namespace Aras.IOM.OAuth
{
    /// <summary>
    /// Makes the signed JWT with which a client proves itself at the token endpoint
    /// (client_assertion_type jwt-bearer), one new assertion for each request.
    /// </summary>
    internal class JwtBearerClientAssertionProvider
    {
        internal const string AssertionType = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";

        private readonly JwtBearerClientAssertionProviderOptions _options;

        internal JwtBearerClientAssertionProvider(JwtBearerClientAssertionProviderOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        internal string ClientId => _options.ClientId;

        internal string CreateAssertion()
        {
            var now = DateTime.UtcNow;
            var claims = new List<Claim>
            {
                new Claim("sub", _options.ClientId),
                new Claim("jti", Guid.NewGuid().ToString("N")),
                new Claim("iat", new DateTimeOffset(now).ToUnixTimeSeconds().ToString(System.Globalization.CultureInfo.InvariantCulture), ClaimValueTypes.Integer64),
            };
            // The issuer is the client id. The token is valid from now until now plus
            // AssertionTokenLifetime, and it is signed with the configured X.509 certificate.
            var token = new JwtSecurityToken(_options.ClientId, _options.Audience, claims, now, now.Add(_options.AssertionTokenLifetime),
                new X509SigningCredentials(_options.Certificate));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
