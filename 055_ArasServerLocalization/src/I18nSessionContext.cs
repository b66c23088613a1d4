/*
 * Answers the session's locale, time zone, language and corporate-offset questions from request
 * headers, the cached language list and server variables. The instance stores only its
 * collaborators, so each call reads the headers and language list again. GetLanguageCode tries the
 * full locale, then the part before the first dash, then the default code. The suffix methods look
 * the chosen code up again in the same list.
 */
using System;
using Aras.I18NUtils;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Localization;

/// <summary>
/// The request's i18n context, read from its LOCALE and TIMEZONE_NAME headers: the language is the
/// database language whose code is the locale or its language part, else the default language
/// (the DefaultLanguageCode variable, "en" when unset).
/// </summary>
internal class I18nSessionContext : ISessionI18nContext
{
    private readonly IInnovatorContext _innovatorContext;
    private readonly ICacheI18NHelper _cacheHelper;
    private readonly IInnovatorVariables _innovatorVariables;
    private readonly ICorporateTimeZoneProvider _corporateTimeZoneProvider;

    public I18nSessionContext(IInnovatorContext innovatorContext, ICacheI18NHelper cacheHelper,
        IInnovatorVariables innovatorVariables, ICorporateTimeZoneProvider corporateTimeZoneProvider)
    {
        _innovatorContext = innovatorContext;
        _cacheHelper = cacheHelper;
        _innovatorVariables = innovatorVariables;
        _corporateTimeZoneProvider = corporateTimeZoneProvider;
    }

    public string GetLocale()
    {
        return _innovatorContext.GetDecodedHeader("LOCALE") ?? string.Empty;
    }

    public string GetTimeZone()
    {
        var timeZone = _innovatorContext.GetDecodedHeader("TIMEZONE_NAME");
        // A header naming a zone that DateTimeConverter does not know gives null.
        // GetCorporateToLocalOffset then returns 0.
        return DateTimeConverter.HasTimeZone(timeZone) ? timeZone : null;
    }

    public string GetLanguageCode()
    {
        var locale = GetLocale();
        // Example: locale "de-AT" with only "de" in the list misses on the full code, then matches
        // "de". A dash at index 0, or no dash, skips the second try. An unmatched locale falls
        // back to the default code.
        var dash = locale.IndexOf('-');
        return FindLanguage(locale)?.Code
               ?? (dash > 0 ? FindLanguage(locale.Substring(0, dash))?.Code : null)
               ?? GetDefaultLanguageCode();
    }

    public string GetLanguageSuffix()
    {
        // GetLanguageCode can return a default code that is not in the language list, and the
        // suffix is then empty.
        return FindLanguage(GetLanguageCode())?.Suffix ?? string.Empty;
    }

    public string GetDefaultLanguageCode()
    {
        return _innovatorVariables.GetVariableValue("DefaultLanguageCode", "en");
    }

    public string GetDefaultLanguageSuffix()
    {
        return FindLanguage(GetDefaultLanguageCode())?.Suffix ?? string.Empty;
    }

    /// <summary>
    /// The session zone's UTC offset less the corporate zone's, now; 0 when either is unknown.
    /// </summary>
    public double GetCorporateToLocalOffset()
    {
        var local = GetTimeZone();
        var corporate = _corporateTimeZoneProvider.GetCorporateTimeZone();
        // GetTimeZone has already checked the local zone, so only the corporate zone is checked
        // here.
        if (local == null || !DateTimeConverter.HasTimeZone(corporate))
        {
            return 0;
        }
        var now = DateTime.UtcNow;
        // Both offsets are taken at the same instant, so each zone's daylight saving applies.
        // Example: session UTC+2 and corporate UTC-5 give 120 - (-300) = 420, in minutes.
        return (TimeZoneInfo.FindSystemTimeZoneById(local).GetUtcOffset(now)
                - TimeZoneInfo.FindSystemTimeZoneById(corporate).GetUtcOffset(now)).TotalMinutes;
    }

    private LanguageInfo FindLanguage(string code)
    {
        foreach (var language in _cacheHelper.GetLanguagesList())
        {
            // The match ignores case, and the caller gets the list's own Code. For example, locale
            // "en-us" yields "en-US" when that is the stored code.
            if (string.Equals(language.Code, code, StringComparison.OrdinalIgnoreCase))
                return language;
        }
        return null;
    }
}
