/*
 * Creates self-signed access tokens that impersonate a given user on a given database. Settings
 * are copied from the options once, at construction. Each call builds a new JWT: its header is
 * signed with the configured certificate and typed at+jwt, and its payload carries the client,
 * user, database, scope, lifetime and a random token id. Nothing is cached, so each token has its
 * own id and issue time.
 */
using Aras.IOM.OAuth;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    internal class ImpersonateTokenGenerator : ITokenProvider
    {
        private readonly string _serverId;
        private readonly string _clientId;
        private readonly string _scope;
        private readonly int _accessTokenLifetime;
        private readonly string _userName;
        private readonly string _database;
        private readonly X509Certificate2 _certificate;

        internal ImpersonateTokenGenerator(ImpersonateTokenGeneratorOptions options)
        {
            _serverId = options.ServerId;
            _clientId = options.ClientId;
            _scope = options.Scope;
            _accessTokenLifetime = options.AccessTokenLifetime;
            _userName = options.UserName;
            _database = options.Database;
            _certificate = options.Certificate;
        }

        /// <summary>
        /// Completes synchronously, and the cancellation token is not used.
        /// </summary>
        public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            var jwtHeader = CreateJwtHeader();
            var jwtPayload = CreateJwtPayload();

            var jwtToken = new JwtSecurityToken(jwtHeader, jwtPayload);
            var jwt = new JwtSecurityTokenHandler().WriteToken(jwtToken);

            return Task.FromResult(jwt);
        }

        private JwtHeader CreateJwtHeader()
        {
            // Signing needs a certificate that holds a private key, and the header takes its
            // signing details from these credentials.
            var jwtHeader = new JwtHeader(new Microsoft.IdentityModel.Tokens.X509SigningCredentials(_certificate));
            jwtHeader["typ"] = "at+jwt";
            return jwtHeader;
        }

        private JwtPayload CreateJwtPayload()
        {
            var claims = new List<Claim>
            {
                new Claim("client_id", _clientId),
                new Claim("sub", _userName),
                new Claim("username", _userName),
                new Claim("database", _database)
            };

            var now = DateTimeOffset.UtcNow;
            var unixNow = now.ToUnixTimeSeconds();

            // The issuer is _serverId, and the audience is null here and added below with two
            // values. Not-before is now and expiry is now plus _accessTokenLifetime seconds, e.g.
            // 3600 gives a token valid for one hour.
            JwtPayload jwtPayload = new JwtPayload(_serverId, null, claims, now.UtcDateTime, now.UtcDateTime.AddSeconds(_accessTokenLifetime));
            jwtPayload.Add("idp", "local");
            jwtPayload.Add("aud", new[] {_scope, _serverId + "/resources"});
            jwtPayload.Add("scope", new []{_scope});
            // auth_time and iat use the same Unix-seconds value, taken from the same instant as
            // not-before.
            jwtPayload.Add("auth_time", unixNow);
            jwtPayload.Add("iat", unixNow);
            jwtPayload.Add("amr", new[] { "impersonate" });
            jwtPayload.Add("jti", CreateGuid());

            return jwtPayload;
        }

        /// <summary>
        /// Gives 32 uppercase hex characters from 16 cryptographically random bytes: BitConverter
        /// joins the byte pairs with dashes, and the dashes are stripped.
        /// </summary>
        private static string CreateGuid()
        {
            var data = new byte[0x10];

            using (var cryptoRandomDataGenerator = RandomNumberGenerator.Create())
                cryptoRandomDataGenerator.GetBytes(data);

            return BitConverter.ToString(data).Replace("-", string.Empty);
        }
    }
}
