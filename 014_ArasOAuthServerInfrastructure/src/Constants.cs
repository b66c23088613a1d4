/*
 * Key names ConfigurationExtensions reads to get the sign-in and sign-out cookie schemes.
 */
namespace Aras.OAuth.Server.Infrastructure;

internal static class Constants
{
    internal static class ConfigurationKeys
    {
        internal const string CookieNameKey = "Aras.OAuth.CookieName";
        internal const string ExternalCookieNameKey = "Aras.OAuth.ExternalCookieName";
    }
}
