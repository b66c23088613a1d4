/*
 * Validates the token validation options, then sets CertificateObject to a Lazy that loads the
 * certificate from its descriptor on first access.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Options;

namespace Aras.OAuth.Configuration.Options {
    class TokenValidationPostConfigureOptions :
        IPostConfigureOptions<TokenValidation> {

        readonly IOptionsValidator<TokenValidation> _tokenValidationOptionsValidator;

        public TokenValidationPostConfigureOptions(IOptionsValidator<TokenValidation> tokenValidationOptionsValidator) {

            _tokenValidationOptionsValidator = tokenValidationOptionsValidator;
        }

        public void PostConfigure(string optionsName, TokenValidation tokenValidationOptions) {

            _tokenValidationOptionsValidator.Validate(tokenValidationOptions);

            // The default Lazy mode loads only once, even under concurrent access. If loading
            // throws, the exception is cached and rethrown on every later access to Value.
            tokenValidationOptions.CertificateObject = new Lazy<X509Certificate2>(
                () => tokenValidationOptions.Certificate.LoadCertificate());
        }
    }
}
