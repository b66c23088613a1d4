namespace Aras.Server.Core.Abstractions.Internal
{
    /// <summary>
    /// Column names of multilingual properties.
    /// </summary>
    public interface II18NHelper
    {
        /// <summary>SQL that reads the property in the session's language, else the default language.</summary>
        string GetMlPropNm4SqlQuery(string propNm, ISessionI18nContext sessionI18NContext);

        /// <summary>The column of the multilingual property in the language; empty for a language the database lacks.</summary>
        string GetRealColumnNmByLangCode(string mlPropNm, string langCode);
    }
}
