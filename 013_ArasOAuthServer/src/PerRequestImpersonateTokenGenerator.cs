/*
 * Mints signed JWT access tokens for impersonation directly, without a token request. For a given
 * scope, database and user it builds claims that name the server itself as the client, adds two
 * audiences, the issue time, an "impersonate" authentication method and a random token id, and
 * then issues the token. The lifetime comes from the server's own client registry entry.
 */
using IdentityServer4;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Aras.OAuth.Configuration;
using Microsoft.AspNetCore.Authentication;
using ClaimType = System.Security.Claims.Claim;

namespace Aras.OAuth.Server
{
    internal class PerRequestImpersonateTokenGenerator : IImpersonateTokenGenerator
    {
        private readonly string _serverId;
        private readonly int _accessTokenLifetime;
        private readonly IdentityServerTools _identityServerTools;
        private readonly ISystemClock _clock;

        public PerRequestImpersonateTokenGenerator(
          ServerConfiguration serverConfiguration,
          IdentityServerTools identityServerTools,
          ISystemClock clock)
        {
            _serverId = serverConfiguration.ServerId;
            // First throws InvalidOperationException during construction when no client registry
            // has the server's id.
            var serverRegistry = serverConfiguration.ClientRegistries.First(clientRegistry => clientRegistry.Id == _serverId);
            _accessTokenLifetime = serverRegistry.TokenLifetime.AccessTokenLifetime;
            _identityServerTools = identityServerTools;
            _clock = clock;
        }

        public Task<string> GenerateTokenAsync(string scope, string database, string userName)
        {
            var now = _clock.UtcNow;
            // auth_time and iat share this Unix-seconds value written as an invariant string.
            var issued = now.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            // A server id of "oauth", for example, gives the audience "oauth/resources"; the scope
            // is also added as a second audience.
            var aud = _serverId + "/resources";
            var claims = new List<ClaimType>
            {
                new ClaimType("client_id", _serverId),
                new ClaimType("scope", scope),
                new ClaimType("aud", scope),
                new ClaimType("aud", aud),
                new ClaimType("idp", "local"),
                new ClaimType("auth_time", issued),
                new ClaimType("iat", issued),
                new ClaimType("amr", "impersonate"),
                new ClaimType("jti", CreateGuid()),
            };

            // Database and user name are optional. Without a user name the token has no sub claim.
            if (!string.IsNullOrEmpty(database))
            {
                claims.Add(new ClaimType("database", database));
            }

            if (!string.IsNullOrEmpty(userName))
            {
                claims.Add(new ClaimType("username", userName));
                claims.Add(new ClaimType("sub", userName));
            }

            // The lifetime is the registry's AccessTokenLifetime, passed as the token lifetime in
            // seconds.
            return _identityServerTools.IssueJwtAsync(_accessTokenLifetime, claims);
        }

        /// <summary>
        /// Turns 16 random bytes into 32 uppercase hex characters; for example, bytes 0A FF become
        /// "0A-FF" and then "0AFF".
        /// </summary>
        private static string CreateGuid()
        {
            var bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
            return BitConverter.ToString(bytes).Replace("-", string.Empty, StringComparison.Ordinal);
        }
    }
}
