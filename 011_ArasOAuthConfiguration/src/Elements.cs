/*
 * Element and collection types that make up the OAuth configuration sections. Every property reads
 * the base indexer under a Constants key and casts the value to its declared type. Defaults come
 * from DefaultValue and apply when the attribute is absent. ElementCollection creates a T for each
 * child element and uses the element itself as its key.
 */
using System.Configuration;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// A list of elements named by the ConfigurationCollection attribute of the property that
    /// holds it. An element is its own key, so two equal entries in one list are an error.
    /// </summary>
    internal class ElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
    {
        /// <summary>
        /// The new() constraint lets the collection create an empty T for each child it parses.
        /// </summary>
        protected override ConfigurationElement CreateNewElement() => new T();

        /// <summary>
        /// ConfigurationElement's Equals compares property values, which is how two entries with
        /// the same values collide as one key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) => element;
    }

    internal class ScopeElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Name)]
        internal string Name => (string)this[Constants.Name];
    }

    internal class GrantTypeElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Name)]
        internal string Name => (string)this[Constants.Name];
    }

    internal class CorsOriginElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Value)]
        internal string Value => (string)this[Constants.Value];
    }

    internal class RedirectUriElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Value)]
        internal string Value => (string)this[Constants.Value];
    }

    /// <summary>
    /// Type JwtBearerAssertionServerSecret in a client registry, JwtBearerAssertionClientSecret
    /// in the client settings; other types are ignored.
    /// </summary>
    internal class SecretElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Type)]
        internal string Type => (string)this[Constants.Type];

        [ConfigurationProperty(Constants.Certificate)]
        internal CertificateElement Certificate => (CertificateElement)this[Constants.Certificate];

        [ConfigurationProperty(Constants.TokenLifetime)]
        internal TokenLifetimeElement TokenLifetime => (TokenLifetimeElement)this[Constants.TokenLifetime];
    }

    /// <summary>
    /// Seconds; the defaults are those of the OAuthServer options.
    /// </summary>
    internal class TokenLifetimeElement : ConfigurationElement
    {
        /// <summary>
        /// 3600 seconds is one hour.
        /// </summary>
        [ConfigurationProperty(Constants.AccessTokenLifetime, DefaultValue = 3600)]
        internal int AccessTokenLifetime => (int)this[Constants.AccessTokenLifetime];

        /// <summary>
        /// An attribute argument must be a compile-time constant, so this default has to stay a
        /// const in Constants.
        /// </summary>
        [ConfigurationProperty(Constants.AssertionTokenLifetime, DefaultValue = Constants.AssertionTokenLifetimeDefaultValue)]
        internal int AssertionTokenLifetime => (int)this[Constants.AssertionTokenLifetime];

        /// <summary>
        /// 300 seconds is five minutes; the authorization code below has the same default.
        /// </summary>
        [ConfigurationProperty(Constants.IdentityTokenLifetime, DefaultValue = 300)]
        internal int IdentityTokenLifetime => (int)this[Constants.IdentityTokenLifetime];

        [ConfigurationProperty(Constants.AuthorizationCodeLifetime, DefaultValue = 300)]
        internal int AuthorizationCodeLifetime => (int)this[Constants.AuthorizationCodeLifetime];

        /// <summary>
        /// 2592000 / 86400 = 30 days.
        /// </summary>
        [ConfigurationProperty(Constants.RefreshTokenAbsoluteLifetime, DefaultValue = 2592000)]
        internal int RefreshTokenAbsoluteLifetime => (int)this[Constants.RefreshTokenAbsoluteLifetime];

        /// <summary>
        /// 1296000 / 86400 = 15 days, half the absolute lifetime.
        /// </summary>
        [ConfigurationProperty(Constants.RefreshTokenSlidingLifetime, DefaultValue = 1296000)]
        internal int RefreshTokenSlidingLifetime => (int)this[Constants.RefreshTokenSlidingLifetime];

        [ConfigurationProperty(Constants.RefreshTokenAbsoluteExpiration, DefaultValue = true)]
        internal bool RefreshTokenAbsoluteExpiration => (bool)this[Constants.RefreshTokenAbsoluteExpiration];

        [ConfigurationProperty(Constants.RefreshTokenOneTimeOnly, DefaultValue = true)]
        internal bool RefreshTokenOneTimeOnly => (bool)this[Constants.RefreshTokenOneTimeOnly];
    }

    internal class CacheElement : ConfigurationElement
    {
        /// <summary>
        /// Caching is off unless enabled is set.
        /// </summary>
        [ConfigurationProperty(Constants.Enabled, DefaultValue = false)]
        internal bool Enabled => (bool)this[Constants.Enabled];

        /// <summary>
        /// Seconds.
        /// </summary>
        [ConfigurationProperty(Constants.Duration, DefaultValue = 300)]
        internal int Duration => (int)this[Constants.Duration];
    }

    internal class AuthenticationCookieElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.CookieName, DefaultValue = "Aras.OAuth")]
        internal string CookieName => (string)this[Constants.CookieName];

        /// <summary>
        /// Seconds.
        /// </summary>
        [ConfigurationProperty(Constants.CookieLifetime, DefaultValue = 36000)]
        internal int CookieLifetime => (int)this[Constants.CookieLifetime];

        [ConfigurationProperty(Constants.CookieAbsoluteExpiration, DefaultValue = false)]
        internal bool CookieAbsoluteExpiration => (bool)this[Constants.CookieAbsoluteExpiration];
    }

    /// <summary>
    /// Holds only the certificate used for token signing.
    /// </summary>
    internal class TokenSigningElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Certificate)]
        internal CertificateElement Certificate => (CertificateElement)this[Constants.Certificate];
    }

    internal class ServerLocationElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Url)]
        internal string Url => (string)this[Constants.Url];
    }
}
