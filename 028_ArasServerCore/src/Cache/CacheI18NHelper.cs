/*
 * Language and Variable rows are read from the database into one cacheable object on a cache miss,
 * and it is then served from the database's item cache segment. CacheI18NHelper gets that object
 * through its Info property for every call, and InnovatorVariables asks CacheI18NHelper for a
 * variable and falls back to a caller's default. The class attribute ties the entry to the
 * Language and Variable item types through the same id the entry reports in GetGuidsItemDependsOn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// The database's languages and Variable items, read whole and dropped when a Language or a
    /// Variable changes. They give the session's language, which the cache's other entries are
    /// kept by, so they are kept in the item segment under a key without a language.
    /// </summary>
    [CacheDependency(CacheSegmentType.Item, typeof(LanguagesAndVariablesInfo), nameof(LanguagesAndVariablesInfo.GetItemTypeDependencies))]
    internal class CacheI18NHelper : ICacheI18NHelper, ICacheInnovatorVariables
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CacheI18NHelper(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        private LanguagesAndVariablesInfo Info
        {
            get
            {
                var itemCache = _cache.GetDatabaseCache(CacheSegmentType.Item);
                var key = LanguagesAndVariablesInfo.GetKey();
                // A missing entry and an entry of another type both count as a miss; the freshly
                // read instance then replaces whatever the key held.
                if (itemCache.GetItem(key) is not LanguagesAndVariablesInfo info)
                {
                    info = LanguagesAndVariablesInfo.GetInstance(_database.InnDatabase);
                    itemCache.SetItem(key, info);
                }

                return info;
            }
        }

        public IList<LanguageInfo> GetLanguagesList() => Info.Languages;

        /// <summary>The variable of the current database (the only one the cache reads).</summary>
        public VarInfo GetVarInfo(string name, string databaseId)
        {
            // A null name returns null before the lookup, because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key.
            return name != null && Info.Variables.TryGetValue(name, out var variable) ? variable : null;
        }
    }

    /// <summary>The Variable items' values by name, through the cache.</summary>
    internal sealed class InnovatorVariables : IInnovatorVariables
    {
        private readonly ICacheInnovatorVariables _cacheVariables;

        public InnovatorVariables(ICacheInnovatorVariables cacheVariables)
        {
            _cacheVariables = cacheVariables;
        }

        public string GetVariableValue(string name) => GetVariableValue(name, null, null, out _);

        public string GetVariableValue(string name, string defaultValue) => GetVariableValue(name, null, defaultValue, out _);

        /// <summary>
        /// found reflects whether the variable exists, not whether it has a value. A variable whose
        /// VALUE and DEFAULT_VALUE are both null gives found true and returns null, not
        /// defaultValue.
        /// </summary>
        public string GetVariableValue(string name, string databaseId, string defaultValue, out bool found)
        {
            var variable = _cacheVariables.GetVarInfo(name, databaseId);
            found = variable != null;
            return found ? variable.Value : defaultValue;
        }
    }

    /// <summary>Every language (its suffix is "_" and its code) and every variable (its value, else its default value).</summary>
    [Serializable]
    internal class LanguagesAndVariablesInfo : ICacheable
    {
        /// <summary>
        /// The same constant feeds the dependency region, GetGuidsItemDependsOn and the cache key.
        /// A change to Language or Variable therefore reaches this entry only while all three use
        /// it.
        /// </summary>
        private const string LanguagesAndVariablesCacheId = "4B8E2D6A1C3F4E5A9B7D0C2E4F6A8B1D";

        public List<LanguageInfo> Languages { get; } = new List<LanguageInfo>();

        /// <summary>
        /// The comparer is case-insensitive, so a lookup of "smtpserver" finds a row named
        /// "SMTPServer".
        /// </summary>
        public Dictionary<string, VarInfo> Variables { get; } = new Dictionary<string, VarInfo>(StringComparer.OrdinalIgnoreCase);

        public string[] GetGuidsItemDependsOn() => new[] { LanguagesAndVariablesCacheId };

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[] { "Language", "Variable" }, LanguagesAndVariablesCacheId);
        }

        internal static ArrayList GetKey()
        {
            return new ArrayList { "GetLanguagesAndVariablesFromCache", LanguagesAndVariablesCacheId };
        }

        internal static LanguagesAndVariablesInfo GetInstance(InnovatorDatabase database)
        {
            var info = new LanguagesAndVariablesInfo();
            using (var rs = database.ExecuteSelectCommand("SELECT [CODE] FROM " + database.GetTableName("Language")))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    var code = rs.GetValue<string>("CODE");
                    info.Languages.Add(new LanguageInfo(code, "_" + code));
                }
            }

            using (var rs = database.ExecuteSelectCommand("SELECT [NAME],[VALUE],[DEFAULT_VALUE] FROM " + database.GetTableName("Variable")))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    var name = rs.GetValue<string>("NAME");
                    // The indexer is used rather than Add, so two names that differ only in case
                    // keep the later row instead of throwing. The ?? only replaces null, so an
                    // empty-string VALUE is kept rather than the default.
                    info.Variables[name] = new VarInfo { Name = name, Value = rs.GetValue<string>("VALUE") ?? rs.GetValue<string>("DEFAULT_VALUE") };
                }
            }

            return info;
        }
    }
}
