using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>The database's languages, read from its Language items once and kept until one changes.</summary>
    [CacheDependency(CacheSegmentType.Item, typeof(LanguagesInfo), nameof(LanguagesInfo.GetItemTypeDependencies))]
    internal class CacheI18NHelper : ICacheI18NHelper
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CacheI18NHelper(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        public IList<LanguageInfo> GetLanguagesList()
        {
            return _cache.CacheDriver(LanguagesInfo.GetKey(), key => LanguagesInfo.GetInstance(_database.InnDatabase)).Languages;
        }
    }

    /// <summary>Every language: its code and the suffix of its columns.</summary>
    [Serializable]
    internal class LanguagesInfo : ICacheable
    {
        private const string LanguagesCacheId = "8B4D6F1A3C5E7A9B1D3F5A7C9E1B3D5F";

        private readonly List<string> _ids = new List<string>();

        public List<LanguageInfo> Languages { get; } = new List<LanguageInfo>();

        public string[] GetGuidsItemDependsOn() => _ids.ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(new[] { "Language" }, LanguagesCacheId);

        internal static ArrayList GetKey() => new ArrayList { "GetLanguagesFromCache", LanguagesCacheId };

        internal static LanguagesInfo GetInstance(InnovatorDatabase database)
        {
            var info = new LanguagesInfo();
            using var rows = database.ExecuteSelectCommand("SELECT [ID],[CODE],[SUFFIX] FROM " + database.GetTableName("Language")
                + database.GetIsolationLevelSqlHintsForCacheQueries(true) + " ORDER BY [CODE]");
            foreach (var row in rows.Enumerate())
            {
                info._ids.Add(row.GetValue<string>("ID"));
                info.Languages.Add(new LanguageInfo(row.GetValue<string>("CODE"), row.GetValue<string>("SUFFIX") ?? string.Empty));
            }

            return info;
        }
    }
}
