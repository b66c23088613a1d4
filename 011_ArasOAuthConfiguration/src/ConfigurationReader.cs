/*
 * Reads OAuth settings from a System.Configuration section and turns them into immutable server,
 * token-validation and client configuration objects. The section comes either from the process's
 * own section named oauth or from a named section in a given file opened as machine configuration.
 * Both constructors throw ConfigurationErrorsException when the section is absent, so every later
 * call can assume _oauthSection is non-null. The three Get methods are explicit interface
 * implementations that share GetClientRegistry, GetRequiredScope and LoadCertificate. No
 * certificate is loaded while reading: each is wrapped in a Lazy, so its file or store is touched
 * only when the consuming object first reads it.
 */
using Aras.Cryptography;
using Aras.Cryptography.Certificates;
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// The component responsible for reading component configuration from Oauth configuration section 
    /// in the process configuration file and the additional configuration file.
    /// </summary>
    internal class ConfigurationReader : IConfigurationReader
    {
        /// <summary>
        /// Fixed at construction. The Has* properties read IsPresent, which is false for a child
        /// element that was not written in the file, even though the section still exposes that
        /// element with default values.
        /// </summary>
        private readonly OAuthSection _oauthSection;
        /// <summary>
        /// Used only for certificate file passwords, when a Lazy certificate is first resolved
        /// rather than during construction.
        /// </summary>
        private readonly IConfigDecryptor _configDecryptor;

        public bool HasTokenValidationConfiguration => _oauthSection.TokenValidation.ElementInformation.IsPresent;

        public bool HasClientConfiguration => _oauthSection.Client.ElementInformation.IsPresent;

        public bool HasServerConfiguration => _oauthSection.Server.ElementInformation.IsPresent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationReader"/> class for 
        /// a machine configuration file (the process configuration file).
        /// </summary>
        internal ConfigurationReader()
        {
            // GetSection returns null when no section named oauth is declared, and the check below
            // turns that into the exception. Utils filters on this exact message text.
            _oauthSection = (OAuthSection)ConfigurationManager.GetSection("oauth");
            if (_oauthSection == null)
            {
                throw new ConfigurationErrorsException("Missing oauth configuration section");
            }

            _configDecryptor = new ConfigDecryptor();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationReader"/> class for 
        /// a provided configuration file.
        /// </summary>
        /// <param name="configPath">A path to a configuration file.</param>
        /// <param name="sectionName">A section name.</param>
        internal ConfigurationReader(string configPath, string sectionName)
            : this(configPath, sectionName, new ConfigDecryptor())
        {
        }

        /// <summary>
        /// The two-argument constructor forwards here with a new ConfigDecryptor. The throw message
        /// matches the parameterless constructor's, which Utils depends on.
        /// </summary>
        internal ConfigurationReader(string configPath, string sectionName, IConfigDecryptor configDecryptor)
        {
            var configMap = new ConfigurationFileMap(configPath);
            // ConfigurationFileMap sets the machine configuration file name, so the given path is
            // opened as the machine configuration and sectionName is looked up in it.
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedMachineConfiguration(configMap);
            _oauthSection = (OAuthSection)configuration.GetSection(sectionName);
            if (_oauthSection == null)
            {
                throw new ConfigurationErrorsException("Missing oauth configuration section");
            }

            _configDecryptor = configDecryptor;
        }

        /// <summary>
        /// Gets <see cref="ServerConfiguration"/> value from the source file.
        /// </summary>
        ServerConfiguration IConfigurationReader.GetServerConfiguration()
        {
            string serverId = _oauthSection.ServerId;
            // Select is deferred and ServerConfiguration stores the sequence unchanged.
            // GetClientRegistry therefore runs again on each enumeration of ClientRegistries, each
            // time building new ClientRegistry objects and new Lazy certificates.
            var clientRegistries = _oauthSection.Server.ClientRegistries.Cast<ClientRegistryElement>()
                .Select(clientRegistry => GetClientRegistry(clientRegistry));
            var scopes = _oauthSection.Server.Scopes.Cast<ScopeElement>().Select(scope => scope.Name);
            var authenticationCookieElement = _oauthSection.Server.AuthenticationCookie;
            var authenticationCookie = new AuthenticationCookie(
                authenticationCookieElement.CookieName,
                authenticationCookieElement.CookieLifetime,
                authenticationCookieElement.CookieAbsoluteExpiration);

            var certificateElement = _oauthSection.Server.TokenSigning.Certificate;
            // The element is captured so the lambda reads it when Value is first used. With Lazy's
            // default mode, a failed load is cached and rethrown on every later access.
            var signingCertificate = new Lazy<X509Certificate2>(() => LoadCertificate(certificateElement));

            return new ServerConfiguration(
                serverId,
                clientRegistries,
                scopes,
                authenticationCookie,
                signingCertificate);
        }

        /// <summary>
        /// Gets <see cref="TokenValidationConfiguration"/> value from the source file.
        /// </summary>
        TokenValidationConfiguration IConfigurationReader.GetTokenValidationConfiguration()
        {
            string serverId = _oauthSection.ServerId;

            // Also deferred: each enumeration of RequiredScopes rebuilds the RequiredScope objects
            // from the elements.
            var requiredScopes = _oauthSection.TokenValidation.RequiredScopes.Cast<RequiredScopeElement>()
                .Select(requiredScopeElement => GetRequiredScope(requiredScopeElement));

            var certificateElement = _oauthSection.TokenValidation.Certificate;
            var certificate = new Lazy<X509Certificate2>(() => LoadCertificate(certificateElement));

            var cacheElement = _oauthSection.TokenValidation.Cache;
            // Duration is taken as seconds, so 600 becomes a 10-minute TimeSpan. ClockSkew is
            // passed as a raw number, and TokenValidationConfiguration converts it with
            // FromSeconds too.
            var cacheConfiguration = new CacheConfiguration(cacheElement.Enabled, TimeSpan.FromSeconds(cacheElement.Duration));

            var clockSkew = _oauthSection.TokenValidation.ClockSkew;

            return new TokenValidationConfiguration(serverId, requiredScopes, certificate, cacheConfiguration, clockSkew);
        }

        /// <summary>
        /// Gets <see cref="ClientConfiguration"/> value from the source file.
        /// </summary>
        ClientConfiguration IConfigurationReader.GetClientConfiguration()
        {
            string serverId = _oauthSection.ServerId;
            string clientId = _oauthSection.Client.Id;
            var secret = _oauthSection.Client.Secret;
            string serverLocationUrl = _oauthSection.Client.ServerLocation.Url;

            BaseSecret certificateSecret = null;
            // Only this secret type produces a certificate secret. Any other or missing type
            // leaves certificateSecret null, and ClientConfiguration is built without a secret.
            if (secret.Type == "JwtBearerAssertionClientSecret")
            {
                var secretCertificateElement = secret.Certificate;
                certificateSecret = new CertificateSecret(
                    new Lazy<X509Certificate2>(() => LoadCertificate(secretCertificateElement)),
                    secret.TokenLifetime.AssertionTokenLifetime);
            }

            return new ClientConfiguration(serverId, clientId, certificateSecret, serverLocationUrl);
        }

        /// <summary>
        /// Copies one client registration element into a ClientRegistry. All eight token lifetime
        /// settings are forwarded, so TokenLifetime's parameter defaults never apply here.
        /// </summary>
        private ClientRegistry GetClientRegistry(ClientRegistryElement clientRegistryElement)
        {
            string id = clientRegistryElement.Id;
            bool enabled = clientRegistryElement.Enabled;
            bool requirePKCE = clientRegistryElement.RequirePKCE;

            var tokenLifetime = new TokenLifetime(
                clientRegistryElement.TokenLifetime.AccessTokenLifetime,
                clientRegistryElement.TokenLifetime.AssertionTokenLifetime,
                clientRegistryElement.TokenLifetime.IdentityTokenLifetime,
                clientRegistryElement.TokenLifetime.AuthorizationCodeLifetime,
                clientRegistryElement.TokenLifetime.RefreshTokenAbsoluteLifetime,
                clientRegistryElement.TokenLifetime.RefreshTokenSlidingLifetime,
                clientRegistryElement.TokenLifetime.RefreshTokenAbsoluteExpiration,
                clientRegistryElement.TokenLifetime.RefreshTokenOneTimeOnly);

            var secrets = new System.Collections.Generic.List<BaseSecret>();
            // Only secrets of type JwtBearerAssertionServerSecret are kept, each as a
            // CertificateSecret without an assertion lifetime. Entries of any other type are
            // dropped without error, so a registry can end up with an empty secret list.
            foreach (SecretElement secretElement in clientRegistryElement.Secrets)
            {
                if (secretElement.Type == "JwtBearerAssertionServerSecret")
                {
                    var secretCertificateElement = secretElement.Certificate;
                    var certificateSecret = new CertificateSecret(
                        new Lazy<X509Certificate2>(() => LoadCertificate(secretCertificateElement)));
                    secrets.Add(certificateSecret);
                }
            }

            // These lists stay as deferred Select sequences over the element collections, as in
            // GetServerConfiguration.
            var allowedScopes = clientRegistryElement.AllowedScopes.Cast<ScopeElement>().Select(scope => scope.Name);
            var allowedGrantTypes = clientRegistryElement.AllowedGrantTypes.Cast<GrantTypeElement>().Select(grantType => grantType.Name);
            var allowedCorsOrigins = clientRegistryElement.AllowedCorsOrigins.Cast<CorsOriginElement>()
                .Select(allowedCorsOriginElement => allowedCorsOriginElement.Value);
            var redirectUris = clientRegistryElement.RedirectUris.Cast<RedirectUriElement>()
                .Select(redirectUriElement => redirectUriElement.Value);
            var postLogoutRedirectUris = clientRegistryElement.PostLogoutRedirectUris.Cast<RedirectUriElement>()
                .Select(postLogoutRedirectUriElement => postLogoutRedirectUriElement.Value);
            string frontChannelLogoutUri = clientRegistryElement.FrontChannelLogoutUri.Value;
            string backChannelLogoutUri = clientRegistryElement.BackChannelLogoutUri.Value;

            return new ClientRegistry(
                id,
                enabled,
                tokenLifetime,
                secrets,
                allowedScopes,
                allowedGrantTypes,
                allowedCorsOrigins,
                redirectUris,
                postLogoutRedirectUris,
                frontChannelLogoutUri,
                backChannelLogoutUri,
                requirePKCE);
        }

        private static RequiredScope GetRequiredScope(RequiredScopeElement requiredScopeElement)
        {
            string name = requiredScopeElement.Name;
            string onUrl = requiredScopeElement.OnUrl;
            string onSoapAction = requiredScopeElement.OnSoapAction;
            return new RequiredScope(name, onUrl, onSoapAction);
        }

        /// <summary>
        /// Runs only inside the Lazy factories above, so its exceptions surface where a certificate
        /// is first read, not in the Get methods.
        /// </summary>
        private X509Certificate2 LoadCertificate(CertificateElement certificateElement)
        {
            switch (certificateElement.SourceType)
            {
                case CertificateSourceType.File:
                    // A null or empty password loads the file without one. Otherwise the stored
                    // value is passed through _configDecryptor first, and the result is used as
                    // the password.
                    if (string.IsNullOrEmpty(certificateElement.Password))
                    {
                        return Certificate.Load(certificateElement.AbsoluteFilePath);
                    }
                    else
                    {
                        var decryptedPassword = _configDecryptor.Decrypt(certificateElement.Password);
                        return Certificate.Load(certificateElement.AbsoluteFilePath, decryptedPassword);
                    }

                case CertificateSourceType.CertificateStore:
                    return Certificate.Load(
                        certificateElement.StoreName.Value,
                        certificateElement.StoreLocation.Value,
                        certificateElement.FindType.Value,
                        certificateElement.FindValue,
                        certificateElement.ValidOnly);

                // Any SourceType value other than File and CertificateStore fails here on first
                // certificate access, with the offending value in the message.
                default: throw new NotSupportedException($"{certificateElement.SourceType} value for " +
                    $"{nameof(CertificateElement)}.{nameof(CertificateElement.SourceType)} property is not supported.");
            }
        }
    }
}
