/*
 * Post-configures the client options. It validates them first, then attaches a lazily loaded
 * certificate to a JWT-bearer secret. A validation failure throws as soon as the options are
 * built, but the certificate is read only on the first access to CertificateObject.Value.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Options;

namespace Aras.OAuth.Configuration.Options {
    class OAuthClientPostConfigureOptions :
        IPostConfigureOptions<OAuthClient> {

        readonly IOptionsValidator<OAuthClient> _oauthClientValidator;
        
        public OAuthClientPostConfigureOptions(IOptionsValidator<OAuthClient> oauthClientValidator) {

            _oauthClientValidator = oauthClientValidator;
        }

        public void PostConfigure(string optionsName, OAuthClient oauthClient) {

            _oauthClientValidator.Validate(oauthClient);

            // A null Secret, or one of another type, leaves CertificateObject unset.
            if (oauthClient.Secret != null &&
                oauthClient.Secret.Type == Constants.JwtBearerAssertionType) {
                oauthClient.Secret.CertificateObject = new Lazy<X509Certificate2>(
                    () => oauthClient.Secret.Certificate.LoadCertificate());
            }
        }
    }
}
