/*
 * Maps multilingual property names to language-specific column names and SQL expressions, using
 * the cached language list and the database. Building translation lists is handed to
 * PropertyTranslationsListCreator, with this helper passed along.
 */
using System;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Localization;

internal class I18NHelper : II18NHelper
{
    private readonly ICacheI18NHelper _cacheI18NHelper;
    private readonly IDatabase _database;

    public I18NHelper(ICacheI18NHelper cacheI18NHelper, IDatabase database)
    {
        _cacheI18NHelper = cacheI18NHelper;
        _database = database;
    }

    public string GetRealColumnNmByLangCode(string mlPropNm, string langCode)
    {
        // Returns the property name plus the suffix of the first language whose code matches
        // exactly (ordinal comparison); when nothing matches, the result is an empty string.
        foreach (var language in _cacheI18NHelper.GetLanguagesList())
        {
            if (!string.Equals(language.Code, langCode, StringComparison.Ordinal))
                continue;

            return mlPropNm + language.Suffix;
        }
        return string.Empty;
    }

    public string GetMlPropNm4SqlQuery(string propNm, ISessionI18nContext sessionI18NContext)
    {
        var realName = I18NHelperStatic.GetRealColumnNm(propNm, sessionI18NContext);
        var defLangPropName = I18NHelperStatic.GetDefaultColumnNm(propNm, sessionI18NContext);
        // Builds a call to the function text returned by sqlNull, passing the session-language
        // column first and the default-language column second.
        return $"{_database.InnDatabase.sqlNull()}({realName}, {defLangPropName})";
    }

    public PropertyTranslationsList GetTranslationsList4Property(string mlPropName, string sourceItemTypeId)
    {
        // setDefaultValues defaults to true.
        return GetTranslationsList4Property(mlPropName, sourceItemTypeId, true);
    }

    public PropertyTranslationsList GetTranslationsList4Property(string mlPropName, string sourceItemTypeId,
        bool setDefaultValues)
    {
        return PropertyTranslationsListCreator.Create(mlPropName, sourceItemTypeId, setDefaultValues, _cacheI18NHelper, _database, this);
    }
}
