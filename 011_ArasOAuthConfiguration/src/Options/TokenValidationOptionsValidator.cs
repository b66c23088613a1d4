using System;
using System.Globalization;

using Microsoft.Extensions.Options;

namespace Aras.OAuth.Configuration.Options {
    /// <summary>
    /// Validates token validation options in a fixed order. It checks that a certificate is
    /// present, that every required scope has a name, and finally checks the certificate descriptor
    /// itself. The first failure throws an OptionsValidationException that carries a single message
    /// and the TokenValidation section name. A later problem is therefore reported only after
    /// earlier ones are fixed.
    /// </summary>
    class TokenValidationOptionsValidator : IOptionsValidator<TokenValidation> {
        readonly IOptionsValidator<CertificateDescriptor> _certificateDescriptorValidator;

        public TokenValidationOptionsValidator(IOptionsValidator<CertificateDescriptor> certificateDescriptorValidator) {

            _certificateDescriptorValidator = certificateDescriptorValidator;

        }

        public void Validate(TokenValidation tokenValidationOptions) {

            if (tokenValidationOptions.Certificate == null) {
                throw CreateValidationException(string.Format(CultureInfo.InvariantCulture,
                    "Error configuring TokenValidation: '{0}' is absent.",
                    "Certificate"));
            }

            // An empty name counts as absent, just like null. OnUrl and OnSoapAction are not
            // checked.
            foreach (var requiredScope in tokenValidationOptions.RequiredScopes) {
                if (string.IsNullOrEmpty(requiredScope.Name)) {
                    throw CreateValidationException(string.Format(CultureInfo.InvariantCulture,
                         "Error configuring TokenValidation: '{0}' is absent.",
                         "RequiredScope.Name"));
                }
            }

            // This check runs last, so the descriptor validator only ever receives a non-null
            // certificate.
            _certificateDescriptorValidator.Validate(tokenValidationOptions.Certificate);
        }

        /// <summary>
        /// Returning the exception rather than throwing it lets each call site write throw, which
        /// keeps control flow visible there.
        /// </summary>
        static Exception CreateValidationException(string message) {

            return new OptionsValidationException(Constants.ConfigurationKeys.TokenValidation,
                typeof(TokenValidation),
                new[] { message }
            );
        }
    }
}
