/*
 * Holds the token validation settings: a cache, a certificate descriptor with its lazily loaded
 * certificate, clock skew, required scopes and an issuer. Each required scope carries a name plus
 * OnUrl and OnSoapAction values.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration.Options {
    class Cache {

        public bool Enabled { get; set; }

        public int Duration { get; set; } = 300;
    }

    class RequiredScope {

        public string Name { get; set; }

        public string OnUrl { get; set; }

        public string OnSoapAction { get; set; }

    }

    class TokenValidation {

        /// <summary>
        /// Cache has no default instance, unlike RequiredScopes. It stays null unless configured,
        /// so readers must check it before use.
        /// </summary>
        public Cache Cache { get; set; }

        public Lazy<X509Certificate2> CertificateObject { get; set; }

        public CertificateDescriptor Certificate { get; set; }

        public int ClockSkew { get; set; } = 300;

        public IList<RequiredScope> RequiredScopes { get; set; } = new List<RequiredScope>();

        public string IssuerUri { get; set; } = "OAuthServer";
    }
}
