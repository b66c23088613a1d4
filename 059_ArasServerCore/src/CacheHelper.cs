using System.Collections;

namespace Aras.Server.Core
{
    internal static class CacheHelper
    {
        /// <summary>Appends the session's language code to the key, so each language has its own entry.</summary>
        internal static void AddLangCd2Keys(ArrayList key, ISessionI18nProvider sessionI18nProvider)
        {
            var context = sessionI18nProvider.GetSessionI18nContext();
            if (context != null)
            {
                key.Add(context.GetLanguageCode());
            }
        }
    }
}
