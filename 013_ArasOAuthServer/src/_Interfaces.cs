/*
 * Declares the contracts the server's components depend on. They cover configuration, login and
 * error pages, authentication and impersonation against the Innovator server, certificate checks,
 * localization, and the database list. The file also holds the security header names and the
 * three-state result used for certificate lifetime checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace Aras.OAuth.Server
{
    internal static class SecurityHeaderNames
    {
        internal const string XContentTypeOptions = "X-Content-Type-Options";
        internal const string XFrameOptions = "X-Frame-Options";
        internal const string ContentSecurityPolicy = "Content-Security-Policy";
        /// <summary>
        /// X-Content-Security-Policy is the older prefixed form of the Content-Security-Policy
        /// header.
        /// </summary>
        internal const string XContentSecurityPolicy = "X-Content-Security-Policy";
        internal const string RefererPolicy = "Referrer-Policy";
    }

    internal interface IAppConfigurationReader
    {
        AppConfiguration GetAppConfiguration();
    }

    internal interface IUserPreferencesStore
    {
        bool TryGetValue(string name, out string value);
        
        void SetValue(string name, string value);
    }

    internal interface IAuthenticateService
    {
        Task AuthenticateAsync(string userName, string passwordHash, string database);
    }

    internal interface ILoginViewModelBuilder
    {
        Task<LoginViewModel> BuildAsync(string returnUrl, string errorMessage);
    }

    internal interface IErrorViewModelBuilder
    {
        Task<ErrorViewModel> BuildAsync(string errorId);
    }

    internal interface IErrorDispatcher
    {
        Task<ActionResult> DispatchError(Controller controller, string action, string error, string returnUrl);
    }

    internal interface IImpersonateTokenGenerator
    {
        Task<string> GenerateTokenAsync(string scope, string database, string userName);
    }
    
    internal interface IInnovatorResponseValidator
    {
        Task ValidateAsync(string response);
    }

    internal interface ICertificateLifetimeValidator
    {
        /// <summary>
        /// Classifies a single certificate. CertificatesLifetimeValidator calls this once for each
        /// configured certificate.
        /// </summary>
        CertificateValidationResult Validate(X509Certificate2 certificate);
    }

    internal interface ICertificatesLifetimeValidator
    {
        /// <summary>
        /// Returns nothing, and its implementation reports problems only by logging warnings.
        /// </summary>
        void Validate();
    }

    /// <summary>
    /// The values run in order of shrinking lifetime. Valid means more than the window remains,
    /// PreExpired means zero up to the window inclusive, and Expired means NotAfter has passed.
    /// </summary>
    internal enum CertificateValidationResult
    {
        Valid,
        PreExpired,
        Expired
    }

    internal interface IResourceManager
    {
        IList<CultureInfo> GetSupportedCultures();

        IList<LocalizedResourceData> GetLocalizedResources(string cultureName);
    }

    internal interface IDbListProvider
    {
        Task<IEnumerable<string>> GetDbListAsync();
    }

    internal interface IDbListResponseParser
    {
        /// <summary>
        /// Turns a raw response string into database names. The result is consumed by
        /// IDbListProvider implementations.
        /// </summary>
        IEnumerable<string> Parse(string response);
    }
}
