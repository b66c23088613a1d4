/*
 * Holds the OAuth server settings: the authentication cookie, clients, scopes, issuer and token
 * signing certificate descriptor. CertificateObject starts out null until
 * OAuthServerPostConfigureOptions fills it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration.Options {
    class AuthenticationCookie {

        public int CookieLifetime { get; set; } = 36000;

        public bool CookieAbsoluteExpiration { get; set; }

        public string CookieName { get; set; } = "Aras.OAuth";

    }

    class OAuthServer {

        public AuthenticationCookie AuthenticationCookie { get; set; } = new AuthenticationCookie();

        public Lazy<X509Certificate2> CertificateObject { get; set; }

        public IList<Client> Clients { get; set; } = new List<Client>();

        /// <summary>
        /// This default matches TokenValidation.IssuerUri, so when neither is configured the two
        /// issuers agree.
        /// </summary>
        public string IssuerUri { get; set; } = "OAuthServer";

        public IList<string> Scopes { get; set; } = new List<string>();

        public CertificateDescriptor TokenSigningCertificate { get; set; }

    }
}
