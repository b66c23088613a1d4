/*
 * Caches, per identity, the LORRELIN preference found by joining that identity's Preference to its
 * LORRELIN_Preferences row. The key holds the identity id, and on a miss GetInstance runs the join
 * and keeps only the first row it returns. The entry depends on the Preference and
 * LORRELIN_Preferences item types, and on the id of the row it found.
 */
using System.Collections;

namespace Aras.Server.Core
{
    /// <summary>
    /// The LORRELIN preference of each identity (the LORRELIN_Preferences of its Preference item),
    /// read when first asked for and kept until one changes.
    /// </summary>
    [CacheDependency(CacheSegmentType.Item, typeof(LorrelinPreferencesInfo), nameof(LorrelinPreferencesInfo.GetItemTypeDependencies))]
    internal class CachePreference : ICachePreference
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CachePreference(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        public LorrelinPreferenceInfo GetLorrelinPreferenceByIdentity(string identityId)
        {
            // An identity without a row still gets a cached entry whose Preference is null, so
            // callers must handle a null result. Repeated calls for that identity are answered
            // from the entry rather than a new query.
            return _cache.CacheDriver(LorrelinPreferencesInfo.GetKey(identityId),
                key => LorrelinPreferencesInfo.GetInstance(identityId, _database.InnDatabase)).Preference;
        }
    }

    /// <summary>One identity's LORRELIN preference, or none.</summary>
    internal class LorrelinPreferencesInfo : ICacheable
    {
        private string _id;

        public LorrelinPreferenceInfo Preference { get; private set; }

        /// <summary>
        /// Returns no ids when no row was found, and otherwise only the id of the
        /// LORRELIN_Preferences row.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => _id == null ? new string[0] : new[] { _id };

        /// <summary>
        /// No region id is passed here, unlike the user, property and extended property regions.
        /// </summary>
        internal static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(new[] { "Preference", "LORRELIN_Preferences" });

        internal static ArrayList GetKey(string identityId) => new ArrayList { "GetLorrelinPreferenceFromCache", identityId };

        internal static LorrelinPreferencesInfo GetInstance(string identityId, InnovatorDatabase database)
        {
            var info = new LorrelinPreferencesInfo();
            using var rows = database.ExecuteSelectCommand("SELECT lp.[ID], lp.[USE_LEGACY_3D_VIEW_FILES] FROM " + database.GetTableName("Preference")
                + " p INNER JOIN " + database.GetTableName("LORRELIN_Preferences") + " lp ON lp.[SOURCE_ID] = p.[ID] WHERE p.[IDENTITY_ID] = @identity",
                new InnovatorDBCommandParameterCollection { { "@identity", InnovatorDataType.Id, identityId } });
            // Only the first row is read. The query has no ORDER BY, so if an identity matches
            // several rows, which one is used is not fixed.
            if (!rows.Eof)
            {
                info._id = rows.GetValue<string>("ID");
                // The flag is true only when the column's text is exactly "1".
                info.Preference = new LorrelinPreferenceInfo { UseLegacy3dViewFiles = rows.GetValue<string>("USE_LEGACY_3D_VIEW_FILES") == "1" };
            }

            return info;
        }
    }
}
