/*
 * Turns each configured client registry into an IdentityServer4 Client and collects them in a
 * list, which AddIdentityServer passes to the in-memory client store or registers as
 * IEnumerable<Client>. The constructor copies lifetimes, flags, URIs and grant types from each
 * registry. Certificate secrets become base64 certificate secrets. AddAllowedScopes strips the
 * offline_access scope out and turns it into the AllowOfflineAccess flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.OAuth.Configuration;
using IdentityServer4;
using IdentityServer4.Models;
using Client = IdentityServer4.Models.Client;

namespace Aras.OAuth.Server
{
    internal class Clients : List<Client>
    {
        internal Clients(IEnumerable<ClientRegistry> clientRegistries)
        {
            foreach (var clientRegistry in clientRegistries)
            {
                // The registry's booleans pick IdentityServer enum values: true gives Absolute
                // expiration and one-time-only refresh tokens, false gives Sliding expiration and
                // reusable tokens.
                var refreshTokenExpiration = clientRegistry.TokenLifetime.RefreshTokenAbsoluteExpiration ? TokenExpiration.Absolute : TokenExpiration.Sliding;

                var refreshTokenUsage = clientRegistry.TokenLifetime.RefreshTokenOneTimeOnly ? TokenUsage.OneTimeOnly : TokenUsage.ReUse;

                // The registry Id serves as both the public name and the ClientId that token
                // requests must present.
                var client = new Client
                {
                    ClientName = clientRegistry.Id,
                    ClientId = clientRegistry.Id,
                    Enabled = clientRegistry.Enabled,
                    AccessTokenType = AccessTokenType.Jwt,
                    AccessTokenLifetime = clientRegistry.TokenLifetime.AccessTokenLifetime,
                    IdentityTokenLifetime = clientRegistry.TokenLifetime.IdentityTokenLifetime,
                    AuthorizationCodeLifetime = clientRegistry.TokenLifetime.AuthorizationCodeLifetime,
                    AbsoluteRefreshTokenLifetime = clientRegistry.TokenLifetime.RefreshTokenAbsoluteLifetime,
                    SlidingRefreshTokenLifetime = clientRegistry.TokenLifetime.RefreshTokenSlidingLifetime,
                    RefreshTokenExpiration = refreshTokenExpiration,
                    RefreshTokenUsage = refreshTokenUsage,
                    RequireConsent = false,
                    AllowRememberConsent = false,
                    AllowAccessTokensViaBrowser = true,
                    RequirePkce = clientRegistry.RequirePKCE,
                };

                // A registry with no secrets becomes a public client, so token requests are
                // accepted without client authentication.
                if (!clientRegistry.Secrets.Any())
                {
                    client.RequireClientSecret = false;
                }
                else
                {
                    foreach (var baseSecret in clientRegistry.Secrets)
                    {
                        // Every secret must be a CertificateSecret; any other subtype makes this
                        // cast throw InvalidCastException and aborts building the whole list.
                        var secret = (CertificateSecret)baseSecret;
                        var cert = secret.Certificate;
                        // Exporting as X509ContentType.Cert writes only the DER-encoded
                        // certificate, never the private key, so the stored secret value carries
                        // just public material.
                        var certValue = Convert.ToBase64String(cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert));
                        var certType = IdentityServerConstants.SecretTypes.X509CertificateBase64;
                        client.ClientSecrets.Add(new Secret { Value = certValue, Type = certType });
                    }
                }

                // The null-conditional ToList leaves these collections null when the registry
                // supplies null, and copies them otherwise.
                client.AllowedCorsOrigins = clientRegistry.AllowedCorsOrigins?.ToList();
                client.RedirectUris = clientRegistry.RedirectUris?.ToList();
                client.PostLogoutRedirectUris = clientRegistry.PostLogoutRedirectUris?.ToList();
                client.FrontChannelLogoutUri = clientRegistry.FrontChannelLogoutUri;
                client.BackChannelLogoutUri = clientRegistry.BackChannelLogoutUri;

                AddAllowedScopes(client, clientRegistry.AllowedScopes);


                client.AllowedGrantTypes = clientRegistry.AllowedGrantTypes?.ToList();

                Add(client);
            }
        }

        /// <summary>
        /// Example: scopes ["openid", "offline_access", "api"] give AllowedScopes ["openid", "api"]
        /// and AllowOfflineAccess true. A null scope list gives null AllowedScopes and offline
        /// access switched off.
        /// </summary>
        private static void AddAllowedScopes(Client client, IEnumerable<string> clientRegistryScopes)
        {
            if (clientRegistryScopes == null)
            {
                client.AllowedScopes = null;
                client.AllowOfflineAccess = false;
                return;
            }

            var scopes = clientRegistryScopes.ToList(); // It's cheaper to create a totally separate list than remove elements from an existing list.
            // The comparison is exact and case-sensitive. RemoveAll drops every occurrence, so
            // duplicates are also removed.
            var removedCount = scopes.RemoveAll(scope => scope == "offline_access");

            // When the scope is absent, the flag keeps the value it had on the newly created
            // Client.
            if (removedCount > 0)
            {
                client.AllowOfflineAccess = true;
            }

            client.AllowedScopes = scopes;
        }
    }
}
