/*
 * The root oauth configuration section and the elements beneath it. ServerElement carries the
 * client registries, scopes, authentication cookie and signing certificate. TokenValidationElement
 * carries the required scopes, a certificate, cache settings and clock skew. ClientElement carries
 * a client id, one secret and the server location. Each property reads the base indexer under its
 * Constants key, and an element left out of the file reads with its defaults.
 */
using System.Configuration;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// The oauth section of a configuration file: the server id and the server, token-validation
    /// and client settings, each optional.
    /// </summary>
    internal class OAuthSection : ConfigurationSection
    {
        /// <summary>
        /// Used as the server id when the attribute is absent.
        /// </summary>
        [ConfigurationProperty(Constants.ServerId, DefaultValue = "OAuthServer")]
        internal string ServerId => (string)this[Constants.ServerId];

        [ConfigurationProperty(Constants.Server)]
        internal ServerElement Server => (ServerElement)this[Constants.Server];

        [ConfigurationProperty(Constants.TokenValidation)]
        internal TokenValidationElement TokenValidation => (TokenValidationElement)this[Constants.TokenValidation];

        [ConfigurationProperty(Constants.Client)]
        internal ClientElement Client => (ClientElement)this[Constants.Client];
    }

    internal class ServerElement : ConfigurationElement
    {
        /// <summary>
        /// Registries are keyed by their values, so two registries with identical settings count as
        /// a duplicate entry.
        /// </summary>
        [ConfigurationProperty(Constants.ClientRegistries)]
        [ConfigurationCollection(typeof(ClientRegistryElement), AddItemName = Constants.ClientRegistry)]
        internal ElementCollection<ClientRegistryElement> ClientRegistries => (ElementCollection<ClientRegistryElement>)this[Constants.ClientRegistries];

        [ConfigurationProperty(Constants.Scopes)]
        [ConfigurationCollection(typeof(ScopeElement), AddItemName = Constants.Scope)]
        internal ElementCollection<ScopeElement> Scopes => (ElementCollection<ScopeElement>)this[Constants.Scopes];

        [ConfigurationProperty(Constants.AuthenticationCookie)]
        internal AuthenticationCookieElement AuthenticationCookie => (AuthenticationCookieElement)this[Constants.AuthenticationCookie];

        [ConfigurationProperty(Constants.TokenSigning)]
        internal TokenSigningElement TokenSigning => (TokenSigningElement)this[Constants.TokenSigning];
    }

    internal class TokenValidationElement : ConfigurationElement
    {
        /// <summary>
        /// Uses the same child element name, Constants.Scope, as the server's Scopes list.
        /// </summary>
        [ConfigurationProperty(Constants.RequiredScopes)]
        [ConfigurationCollection(typeof(RequiredScopeElement), AddItemName = Constants.Scope)]
        internal ElementCollection<RequiredScopeElement> RequiredScopes => (ElementCollection<RequiredScopeElement>)this[Constants.RequiredScopes];

        [ConfigurationProperty(Constants.Certificate)]
        internal CertificateElement Certificate => (CertificateElement)this[Constants.Certificate];

        [ConfigurationProperty(Constants.Cache)]
        internal CacheElement Cache => (CacheElement)this[Constants.Cache];

        /// <summary>
        /// Seconds.
        /// </summary>
        [ConfigurationProperty(Constants.ClockSkew, DefaultValue = 300)]
        internal int ClockSkew => (int)this[Constants.ClockSkew];
    }

    internal class ClientElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Id)]
        internal string Id => (string)this[Constants.Id];

        /// <summary>
        /// The client holds a single secret, not a collection.
        /// </summary>
        [ConfigurationProperty(Constants.Secret)]
        internal SecretElement Secret => (SecretElement)this[Constants.Secret];

        [ConfigurationProperty(Constants.ServerLocation)]
        internal ServerLocationElement ServerLocation => (ServerLocationElement)this[Constants.ServerLocation];
    }
}
