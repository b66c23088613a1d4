/*
 * Immutable description of one registered client. Every value is set once by the constructor. The
 * sequences are stored as the references passed in, so a lazy sequence is evaluated again on every
 * enumeration.
 */
using System.Collections.Generic;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// A client registered with the OAuth server.
    /// </summary>
    internal class ClientRegistry
    {
        internal ClientRegistry(
            string id,
            bool enabled,
            TokenLifetime tokenLifetime,
            IEnumerable<BaseSecret> secrets,
            IEnumerable<string> allowedScopes,
            IEnumerable<string> allowedGrantTypes,
            IEnumerable<string> allowedCorsOrigins,
            IEnumerable<string> redirectUris,
            IEnumerable<string> postLogoutRedirectUris,
            string frontChannelLogoutUri,
            string backChannelLogoutUri,
            bool requirePKCE)
        {
            Id = id;
            Enabled = enabled;
            TokenLifetime = tokenLifetime;
            Secrets = secrets;
            AllowedScopes = allowedScopes;
            AllowedGrantTypes = allowedGrantTypes;
            AllowedCorsOrigins = allowedCorsOrigins;
            RedirectUris = redirectUris;
            PostLogoutRedirectUris = postLogoutRedirectUris;
            FrontChannelLogoutUri = frontChannelLogoutUri;
            BackChannelLogoutUri = backChannelLogoutUri;
            RequirePKCE = requirePKCE;
        }

        internal string Id { get; }

        internal bool Enabled { get; }

        /// <summary>
        /// Carries the token lifetimes that apply to this client.
        /// </summary>
        internal TokenLifetime TokenLifetime { get; }

        /// <summary>
        /// Empty for a public client.
        /// </summary>
        internal IEnumerable<BaseSecret> Secrets { get; }

        internal IEnumerable<string> AllowedScopes { get; }

        internal IEnumerable<string> AllowedGrantTypes { get; }

        internal IEnumerable<string> AllowedCorsOrigins { get; }

        internal IEnumerable<string> RedirectUris { get; }

        internal IEnumerable<string> PostLogoutRedirectUris { get; }

        internal string FrontChannelLogoutUri { get; }

        internal string BackChannelLogoutUri { get; }

        /// <summary>
        /// When true, this client is required to use PKCE.
        /// </summary>
        internal bool RequirePKCE { get; }
    }
}
