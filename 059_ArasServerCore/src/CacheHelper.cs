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

        /// <summary>
        /// The metadata dates as the client's metadata cache reads them: "id|modified on" (UTC,
        /// round-trip format) entries joined with ';'.
        /// </summary>
        internal static string PackItemsMetadataResponse(System.Collections.Generic.IEnumerable<MetaDataDate> dates) =>
            dates == null ? string.Empty : string.Join(";", System.Linq.Enumerable.Select(dates, date =>
                date.Id + "|" + date.ModifiedOn.ToUniversalTime().ToString("o", System.Globalization.CultureInfo.InvariantCulture)));

        /// <summary>Item types are packed like the other metadata, ordered by id so that equal sets give equal text.</summary>
        internal static string PackItemTypesMetadataResponse(System.Collections.Generic.IEnumerable<MetaDataDate> dates) =>
            PackItemsMetadataResponse(dates == null ? null : System.Linq.Enumerable.OrderBy(dates, date => date.Id, System.StringComparer.Ordinal));
    }
}
