namespace Aras.Server.Core
{
    /// <summary>
    /// Column names of a multilingual property: the property name with a language suffix.
    /// </summary>
    public static class I18NHelperStatic
    {
        /// <summary>The column in the session's language, e.g. "label" gives "label_de".</summary>
        public static string GetRealColumnNm(string propNm, ISessionI18nContext sessionI18NContext)
        {
            return propNm + sessionI18NContext.GetLanguageSuffix();
        }

        public static string GetDefaultColumnNm(string propNm, ISessionI18nContext sessionI18NContext)
        {
            return propNm + sessionI18NContext.GetDefaultLanguageSuffix();
        }
    }
}
