namespace Aras.Server.Core
{
    /// <summary>
    /// The request's locale, language and time zone.
    /// </summary>
    public interface ISessionI18nContext
    {
        string GetLocale();

        /// <summary>The session's time zone name, null when the request gives no known one.</summary>
        string GetTimeZone();

        string GetLanguageCode();

        string GetLanguageSuffix();

        string GetDefaultLanguageCode();

        string GetDefaultLanguageSuffix();

        /// <summary>Minutes to add to a corporate time to get the session's local time.</summary>
        double GetCorporateToLocalOffset();
    }
}
