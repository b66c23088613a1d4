namespace Aras.Server.Core.Abstractions.Internal
{
    /// <summary>
    /// Column names of multilingual properties.
    /// </summary>
    public interface II18NHelper
    {
        /// <summary>SQL that reads the property in the session's language, else the default language.</summary>
        string GetMlPropNm4SqlQuery(string propNm, ISessionI18nContext sessionI18NContext);
    }
}
