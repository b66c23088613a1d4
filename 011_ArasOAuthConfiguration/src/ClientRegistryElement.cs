/*
 * The clientRegistry element read through System.Configuration. Every property reads the base
 * indexer under the same Constants name its ConfigurationProperty attribute declares, so the two
 * must stay equal. Enabled defaults to true and RequirePKCE to false. Each collection names its
 * child elements through AddItemName, and PostLogoutRedirectUris reuses RedirectUriElement and the
 * same child name as RedirectUris.
 */
using System.Configuration;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// One clientRegistry element of the server settings.
    /// </summary>
    internal class ClientRegistryElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Id)]
        internal string Id => (string)this[Constants.Id];

        [ConfigurationProperty(Constants.Enabled, DefaultValue = true)]
        internal bool Enabled => (bool)this[Constants.Enabled];

        [ConfigurationProperty(Constants.RequirePKCE, DefaultValue = false)]
        internal bool RequirePKCE => (bool)this[Constants.RequirePKCE];

        /// <summary>
        /// A nested element left out of the file still reads as an element carrying
        /// TokenLifetimeElement's defaults.
        /// </summary>
        [ConfigurationProperty(Constants.TokenLifetime)]
        internal TokenLifetimeElement TokenLifetime => (TokenLifetimeElement)this[Constants.TokenLifetime];

        [ConfigurationProperty(Constants.Secrets)]
        [ConfigurationCollection(typeof(SecretElement), AddItemName = Constants.Secret)]
        internal ElementCollection<SecretElement> Secrets => (ElementCollection<SecretElement>)this[Constants.Secrets];

        [ConfigurationProperty(Constants.AllowedScopes)]
        [ConfigurationCollection(typeof(ScopeElement), AddItemName = Constants.Scope)]
        internal ElementCollection<ScopeElement> AllowedScopes => (ElementCollection<ScopeElement>)this[Constants.AllowedScopes];

        [ConfigurationProperty(Constants.AllowedGrantTypes)]
        [ConfigurationCollection(typeof(GrantTypeElement), AddItemName = Constants.GrantType)]
        internal ElementCollection<GrantTypeElement> AllowedGrantTypes => (ElementCollection<GrantTypeElement>)this[Constants.AllowedGrantTypes];

        [ConfigurationProperty(Constants.AllowedCorsOrigins)]
        [ConfigurationCollection(typeof(CorsOriginElement), AddItemName = Constants.Origin)]
        internal ElementCollection<CorsOriginElement> AllowedCorsOrigins => (ElementCollection<CorsOriginElement>)this[Constants.AllowedCorsOrigins];

        [ConfigurationProperty(Constants.RedirectUris)]
        [ConfigurationCollection(typeof(RedirectUriElement), AddItemName = Constants.RedirectUri)]
        internal ElementCollection<RedirectUriElement> RedirectUris => (ElementCollection<RedirectUriElement>)this[Constants.RedirectUris];

        [ConfigurationProperty(Constants.PostLogoutRedirectUris)]
        [ConfigurationCollection(typeof(RedirectUriElement), AddItemName = Constants.RedirectUri)]
        internal ElementCollection<RedirectUriElement> PostLogoutRedirectUris => (ElementCollection<RedirectUriElement>)this[Constants.PostLogoutRedirectUris];

        /// <summary>
        /// Front- and back-channel logout URIs are single elements with a value attribute, not
        /// plain string attributes.
        /// </summary>
        [ConfigurationProperty(Constants.FrontChannelLogoutUri)]
        internal RedirectUriElement FrontChannelLogoutUri => (RedirectUriElement)this[Constants.FrontChannelLogoutUri];

        [ConfigurationProperty(Constants.BackChannelLogoutUri)]
        internal RedirectUriElement BackChannelLogoutUri => (RedirectUriElement)this[Constants.BackChannelLogoutUri];
    }
}
