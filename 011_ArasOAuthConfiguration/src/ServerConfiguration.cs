using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// Contains settings for IdentityServer and Client.
    /// </summary>
    internal class ServerConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Held as Lazy so the signing certificate is loaded only when first read, and then cached.
        /// </summary>
        private readonly Lazy<X509Certificate2> _signingCertificate;

        /// <summary>
        /// The enumerables are stored as given, so deferred queries are evaluated each time they
        /// are read.
        /// </summary>
        internal ServerConfiguration(
            string id,
            IEnumerable<ClientRegistry> clientRegistries,
            IEnumerable<string> scopes,
            AuthenticationCookie authenticationCookie,
            Lazy<X509Certificate2> signingCertificate) : base(id)
        {
            ClientRegistries = clientRegistries;
            Scopes = scopes;
            AuthenticationCookie = authenticationCookie;
            _signingCertificate = signingCertificate;
        }

        /// <summary>
        /// Gets a <see cref="ClientRegistry"/> value.
        /// </summary>
        internal IEnumerable<ClientRegistry> ClientRegistries { get; }

        /// <summary>
        /// Gets a <see cref="Scopes"/> value.
        /// </summary>
        internal IEnumerable<string> Scopes { get; }

        /// <summary>
        /// Gets a <see cref="AuthenticationCookie"/> value.
        /// </summary>
        internal AuthenticationCookie AuthenticationCookie { get; }

        /// <summary>
        /// Gets a <see cref="SigningCertificate"/> value.
        /// </summary>
        internal X509Certificate2 SigningCertificate => _signingCertificate.Value;
    }
}
