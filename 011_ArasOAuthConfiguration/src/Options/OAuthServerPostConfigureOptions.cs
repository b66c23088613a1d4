/*
 * Validates the server options, then gives the token signing descriptor and each JWT-bearer client
 * secret its own lazily loaded certificate. No certificate is read here. Each load happens when
 * its Value is first read.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Options;

namespace Aras.OAuth.Configuration.Options {
    class OAuthServerPostConfigureOptions :
        IPostConfigureOptions<OAuthServer> {

        readonly IOptionsValidator<OAuthServer> _oauthServerOptionsValidator;

        public OAuthServerPostConfigureOptions(IOptionsValidator<OAuthServer> oauthServerOptionsValidator) {

            _oauthServerOptionsValidator = oauthServerOptionsValidator;
        }

        public void PostConfigure(string optionsName, OAuthServer oauthServerOptions) {

            _oauthServerOptionsValidator.Validate(oauthServerOptions);

            // This Lazy is built even if TokenSigningCertificate is null. In that case the failure
            // surfaces when Value is first read, not during post-configuration.
            oauthServerOptions.CertificateObject = new Lazy<X509Certificate2>(
                () => oauthServerOptions.TokenSigningCertificate.LoadCertificate());

            foreach (var client in oauthServerOptions.Clients) {
                foreach (var secret in client.Secrets) {
                    if (secret.Type == Constants.JwtBearerAssertionType) {
                        // Since C# 5, each iteration of a foreach gets a fresh secret variable.
                        // Each lambda therefore loads the certificate of its own secret, not the
                        // last one in the loop.
                        secret.CertificateObject = new Lazy<X509Certificate2>(
                            () => secret.Certificate.LoadCertificate());
                    }
                }
            }
        }
    }
}
