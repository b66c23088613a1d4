using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// The languages of the database, as its Language items give them.
    /// </summary>
    public interface ICacheI18NHelper
    {
        IList<LanguageInfo> GetLanguagesList();
    }

    /// <summary>
    /// One language: its code ("en", "de") and the suffix its columns of multilingual properties
    /// carry ("_de").
    /// </summary>
    public class LanguageInfo
    {
        public LanguageInfo(string code, string suffix)
        {
            Code = code;
            Suffix = suffix;
        }

        public string Code { get; }

        public string Suffix { get; }
    }
}
