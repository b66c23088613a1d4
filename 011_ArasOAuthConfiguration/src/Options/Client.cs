/*
 * Bindable options for one client. The defaults match the configuration element defaults: Enabled
 * true, RequirePKCE false, and a new TokenLifetime. Every list starts empty, so binding that omits
 * a list leaves it empty rather than null. ClientId and both logout URIs start null.
 */
using System.Collections.Generic;

namespace Aras.OAuth.Configuration.Options {
    /// <summary>
    /// A client registration of the OAuth server, bound from OAuthServer:Clients.
    /// </summary>
    class Client {

        public string ClientId { get; set; }

        public bool Enabled { get; set; } = true;

        public TokenLifetime TokenLifetime { get; set; } = new TokenLifetime();

        public IList<Secret> Secrets { get; set; } = new List<Secret>();

        public IList<string> AllowedScopes { get; set; } = new List<string>();

        public IList<string> AllowedGrantTypes { get; set; } = new List<string>();

        public IList<string> AllowedCorsOrigins { get; set; } = new List<string>();

        public IList<string> RedirectUris { get; set; } = new List<string>();

        public IList<string> PostLogoutRedirectUris { get; set; } = new List<string>();

        public string FrontChannelLogoutUri { get; set; }

        public string BackChannelLogoutUri { get; set; }

        public bool RequirePKCE { get; set; }
    }
}
