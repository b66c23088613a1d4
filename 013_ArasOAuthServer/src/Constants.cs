/*
 * Collects named constants for the server. These are the certificate pre-expiration window,
 * appsettings key names, a test configuration key, named HTTP client names, and localization
 * defaults.
 */
namespace Aras.OAuth.Server
{
    internal static class Constants
    {
        /// <summary>
        /// Used by CertificateLifetimeValidator as the PreExpired window and quoted in the warning
        /// text logged by CertificatesLifetimeValidator.
        /// </summary>
        internal const int CertificatesPreExpirationDaysCount = 30;

        internal static class AppSettings
        {
            internal const string AuthenticationAdmin = "AuthenticationAdmin";
            internal const string InnovatorServerUrl = "InnovatorServerUrl";
            internal const string ProductName = "ProductName";
            internal const string LocalAuthenticationDisplayName = "LocalAuthenticationDisplayName";
            internal const string LogoUrl = "LogoUrl";
            internal const string BackgroundImageUrl = "BackgroundImageUrl";
        }

        internal static class ConfigurationKeys
        {
            /// <summary>
            /// The colon is the .NET configuration path separator, so this reads
            /// OAuthServerConfigPath inside the Test section.
            /// </summary>
            internal const string TestOAuthServerConfigPathKey = "Test:OAuthServerConfigPath";
        }

        internal static class HttpClients
        {
            internal const string Authenticate = "InnovatorServerAuthenticate";
            internal const string DbList = "InnovatorServerDbList";
        }

        internal static class Localization
        {
            internal const string LocalizationDirectoryKey = "LocalizationDirectory";
            internal const string DefaultCulture = "en";
            /// <summary>
            /// Used when no localization directory is configured under LocalizationDirectoryKey.
            /// </summary>
            internal const string DefaultLocalizationDirectory = "./i18n/";
        }
    }
}
