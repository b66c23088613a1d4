/*
 * Parses a SOAP XML response and turns any fault into an exception. A fault reporting an
 * incompatible password hash algorithm of MD5 or SHA256 gets its own exception type, and every
 * other fault becomes UnauthorizedAccessException.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Aras.OAuth.Server
{
    internal class InnovatorResponseValidator : IInnovatorResponseValidator
    {
        private readonly ILogger _logger;
        private const string IncompatiblePasswordHashAlgorithmException = "Aras.Server.Core.IncompatiblePasswordHashAlgorithmException";

        public InnovatorResponseValidator(ILogger<InnovatorResponseValidator> logger)
        {
            _logger = logger;
        }

        public Task ValidateAsync(string response)
        {
            var doc = new System.Xml.XmlDocument();
            // Malformed XML makes LoadXml throw straight out of this non-async method, not as a
            // faulted task.
            doc.LoadXml(response);

            if (SoapUtils.HasFault(doc))
            {
                var error = SoapUtils.TryGetFaultString(doc);
                var serverExceptionType = SoapUtils.GetServerExceptionType(doc);

                _logger.LogWarning(response);

                if (string.Equals(serverExceptionType, IncompatiblePasswordHashAlgorithmException, StringComparison.Ordinal))
                {
                    var passwordHashAlgorithm = SoapUtils.GetPasswordHashAlgorithm(doc);

                    // Ordinal comparisons are case-sensitive, so "md5" or an unknown algorithm
                    // falls through to UnauthorizedAccessException.
                    if (string.Equals(passwordHashAlgorithm, "MD5", StringComparison.Ordinal))
                    {
                        throw new UseMd5HashException(error);
                    }

                    if (string.Equals(passwordHashAlgorithm, "SHA256", StringComparison.Ordinal))
                    {
                        throw new UseSha256HashException(error);
                    }
                }

                throw new UnauthorizedAccessException(error);
            }

            // All the work is synchronous, so a response without a fault returns an already
            // completed task.
            return Task.CompletedTask;
        }
    }
}
