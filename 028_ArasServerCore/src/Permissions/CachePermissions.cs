/*
 * Serves access control lookups from three cached snapshots: the permissions with their access
 * rows and the permissions each item type allows, the item attributes, and the environment
 * attributes with the item types that active mandatory policies control. Each CachePermissions
 * property gives the cache a fixed key and a factory that calls the snapshot's static GetInstance
 * against the database, so every lookup method goes through the cache on each call. The
 * CacheDependency attributes tie each snapshot to its GetItemTypeDependencies, which names the
 * item types and the region id. GetGuidsItemDependsOn lists the ids the entry holds. Id and name
 * lookups ignore case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.Queries;

namespace Aras.Server.Core
{
    /// <summary>
    /// The access control definitions, each kind read whole from the database when first asked
    /// for and kept until an item of the item types it is read from changes.
    /// </summary>
    [CacheDependency(CacheSegmentType.Item, typeof(PermissionsInfo), nameof(PermissionsInfo.GetItemTypeDependencies))]
    [CacheDependency(CacheSegmentType.Item, typeof(ItemAttributesInfo), nameof(ItemAttributesInfo.GetItemTypeDependencies))]
    [CacheDependency(CacheSegmentType.Item, typeof(MandatoryAccessInfo), nameof(MandatoryAccessInfo.GetItemTypeDependencies))]
    internal class CachePermissions : ICachePermissions
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CachePermissions(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        /// <summary>
        /// Each read of this property asks the cache again; the factory reads the whole Permission,
        /// Access and Allowed Permission tables through PermissionsInfo.GetInstance.
        /// </summary>
        private PermissionsInfo Permissions =>
            _cache.CacheDriver(PermissionsInfo.GetKey(), key => PermissionsInfo.GetInstance(_database.InnDatabase));

        private ItemAttributesInfo ItemAttributes =>
            _cache.CacheDriver(ItemAttributesInfo.GetKey(), key => ItemAttributesInfo.GetInstance(_database.InnDatabase));

        private MandatoryAccessInfo MandatoryAccess =>
            _cache.CacheDriver(MandatoryAccessInfo.GetKey(), key => MandatoryAccessInfo.GetInstance(_database.InnDatabase));

        public PermissionInfo GetPermissionById(string permissionId)
        {
            // A null id and an id that names no permission both give null rather than throwing.
            // The match ignores case, so an id in upper or lower case finds the same permission.
            return permissionId != null && Permissions.ById.TryGetValue(permissionId, out var permission) ? permission : null;
        }

        public AllowedPermissionsList GetAllowedPermissionsList(string itemTypeId)
        {
            // Taken once into a local so that the allowed ids, and the permissions they are looked
            // up in, come from the same snapshot, even if the cache entry is dropped while the
            // list is built.
            var permissions = Permissions;
            // An item type with no Allowed Permission rows gives an empty list. The null filter
            // drops ids that name no known permission. The rest keep the order their rows were
            // read in, and an id allowed twice appears twice.
            var allowed = permissions.AllowedIdsByItemTypeId.TryGetValue(itemTypeId, out var ids) ? ids : Enumerable.Empty<string>();
            return new AllowedPermissionsList(allowed
                .Select(id => permissions.ById.TryGetValue(id, out var permission) ? permission : null)
                .Where(p => p != null)
                .ToList());
        }

        public IReadOnlyCollection<ItemAttributeInfo> GetItemAttributes()
        {
            return ItemAttributes.All;
        }

        public ItemAttributeInfo GetItemAttributeByName(string name)
        {
            // Scans the whole attribute list on each call and returns the first attribute whose
            // name matches ignoring case, or null when none does.
            return ItemAttributes.All.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IReadOnlyCollection<EnvironmentAttributeInfo> GetEnvironmentAttributes()
        {
            return MandatoryAccess.EnvironmentAttributes;
        }

        public ISet<string> GetMandatoryControlledItemTypeIds()
        {
            // The set holds only item types of policies in the Active state, and its Contains
            // ignores case.
            return MandatoryAccess.ControlledItemTypeIds;
        }
    }

    /// <summary>Every permission with its access rows, and the permissions each item type allows.</summary>
    [Serializable]
    internal class PermissionsInfo : ICacheable
    {
        /// <summary>
        /// Region id of this entry, used by both GetItemTypeDependencies and GetKey, so the key and
        /// the dependency region name the same entry.
        /// </summary>
        private const string PermissionsCacheId = "3C9E1B7A5D2F4A6E8B0C2D4F6A8B0C1E";

        public IDictionary<string, PermissionInfo> ById { get; } = new Dictionary<string, PermissionInfo>(StringComparer.OrdinalIgnoreCase);

        public IDictionary<string, List<string>> AllowedIdsByItemTypeId { get; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Lists the permission ids, so the entry is tied to each permission it holds; access rows
        /// and allowed rows add no ids of their own.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => ById.Keys.ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[] { "Permission", "Access", "Allowed Permission" }, PermissionsCacheId);
        }

        internal static ArrayList GetKey()
        {
            return new ArrayList { "GetPermissionsFromCache", PermissionsCacheId };
        }

        internal static PermissionsInfo GetInstance(InnovatorDatabase database)
        {
            var info = new PermissionsInfo();
            // The same isolation hints are appended after the table name in all three queries.
            string hints = database.GetIsolationLevelSqlHintsForCacheQueries(true);
            // Permissions are read first, because the access rows below can only be attached to a
            // permission already in ById.
            using (var rs = database.ExecuteSelectCommand("SELECT [ID],[NAME] FROM " + database.GetTableName("Permission") + hints))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    var id = rs.GetValue<string>("ID");
                    info.ById[id] = new PermissionInfo(id, rs.GetValue<string>("NAME"), new Dictionary<string, IList<AccessInfo>>(StringComparer.OrdinalIgnoreCase));
                }
            }

            using (var rs = database.ExecuteSelectCommand("SELECT [ID],[SOURCE_ID],[RELATED_ID],[CAN_GET],[CAN_UPDATE],[CAN_DELETE],[CAN_DISCOVER],[CAN_CHANGE_ACCESS],[SHOW_PERMISSIONS_WARNING] FROM "
                + database.GetTableName("Access") + hints))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    var access = new AccessInfo
                    {
                        Id = rs.GetValue<string>("ID"),
                        SourceId = rs.GetValue<string>("SOURCE_ID"),
                        RelatedId = rs.GetValue<string>("RELATED_ID"),
                        CanGet = IsSet(rs, "CAN_GET"),
                        CanUpdate = IsSet(rs, "CAN_UPDATE"),
                        CanDelete = IsSet(rs, "CAN_DELETE"),
                        CanDiscover = IsSet(rs, "CAN_DISCOVER"),
                        CanChangeAccess = IsSet(rs, "CAN_CHANGE_ACCESS"),
                        ShowPermissionsWarning = IsSet(rs, "SHOW_PERMISSIONS_WARNING"),
                    };
                    // An access row whose SOURCE_ID is null or names no permission read above is
                    // skipped. The rest are grouped by RELATED_ID, ignoring case, so two rows of
                    // one permission with the same related id end up in one list, in read order.
                    if (access.SourceId != null && info.ById.TryGetValue(access.SourceId, out var permission))
                    {
                        if (!permission.Accesses.TryGetValue(access.RelatedId, out var accesses))
                        {
                            accesses = new List<AccessInfo>();
                            permission.Accesses[access.RelatedId] = accesses;
                        }

                        accesses.Add(access);
                    }
                }
            }

            using (var rs = database.ExecuteSelectCommand("SELECT [SOURCE_ID],[RELATED_ID] FROM " + database.GetTableName("Allowed Permission") + hints))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    var itemTypeId = rs.GetValue<string>("SOURCE_ID");
                    // Allowed rows are grouped by item type id in read order, with no check for
                    // repeats. Nothing here checks that the permission id exists, which is why
                    // GetAllowedPermissionsList filters the ids.
                    if (!info.AllowedIdsByItemTypeId.TryGetValue(itemTypeId, out var ids))
                    {
                        ids = new List<string>();
                        info.AllowedIdsByItemTypeId[itemTypeId] = ids;
                    }

                    ids.Add(rs.GetValue<string>("RELATED_ID"));
                }
            }

            return info;
        }

        private static bool IsSet(InnovatorDataSet rs, string column)
        {
            // A flag counts as set only when its value, as invariant text, is exactly "1". Any
            // other value, including the "0" passed with the column name, reads as false.
            return Convert.ToString(rs[column, "0"], System.Globalization.CultureInfo.InvariantCulture) == "1";
        }
    }

    /// <summary>Every item attribute with its definitions.</summary>
    [Serializable]
    internal class ItemAttributesInfo : ICacheable
    {
        private const string ItemAttributesCacheId = "7D1F3A5C9E2B4D6F8A0B2C4E6F8A1B3D";

        public IReadOnlyCollection<ItemAttributeInfo> All { get; private set; }

        /// <summary>
        /// Only the attribute ids are listed as the ids this entry depends on.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => All.Select(a => a.Id).ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[] { "ac_PolicyAccessItemAttribute", "ac_PolicyAccessAttrDefinition", "dr_Relationship" }, ItemAttributesCacheId);
        }

        internal static ArrayList GetKey()
        {
            return new ArrayList { "GetItemAttributesFromCache", ItemAttributesCacheId };
        }

        internal static ItemAttributesInfo GetInstance(InnovatorDatabase database)
        {
            return new ItemAttributesInfo { All = FindItemAttributeByIdQuery.Read(database, string.Empty, null) };
        }
    }

    /// <summary>The environment attributes, and the item types active mandatory access policies control.</summary>
    [Serializable]
    internal class MandatoryAccessInfo : ICacheable
    {
        private const string MandatoryAccessCacheId = "9B2D4F6A8C0E1A3B5D7F9A1C3E5B7D9F";

        /// <summary>
        /// DISTINCT keeps an item type once even when several active policies control it; policies
        /// in any other state add nothing.
        /// </summary>
        private const string ControlledItemTypesQuery =
            "SELECT DISTINCT controlled.[RELATED_ID]\r\n" +
            "FROM [innovator].[MP_MACPOLICYCONTROLLEDTYPE] controlled\r\n" +
            "INNER JOIN [innovator].[MP_MACPOLICY] policy ON policy.[ID] = controlled.[SOURCE_ID]\r\n" +
            "WHERE policy.[STATE] = N'Active'";

        public IReadOnlyCollection<EnvironmentAttributeInfo> EnvironmentAttributes { get; private set; }

        public ISet<string> ControlledItemTypeIds { get; private set; }

        /// <summary>
        /// Only environment attribute ids are listed; the controlled item type ids are not.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => EnvironmentAttributes.Select(a => a.Id).ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[] { "mp_PolicyAccessEnvAttribute", "mp_MacPolicy", "mp_MacPolicyControlledType" }, MandatoryAccessCacheId);
        }

        internal static ArrayList GetKey()
        {
            return new ArrayList { "GetMandatoryAccessFromCache", MandatoryAccessCacheId };
        }

        internal static MandatoryAccessInfo GetInstance(InnovatorDatabase database)
        {
            return new MandatoryAccessInfo
            {
                EnvironmentAttributes = FindEnvironmentAttributesQuery.Read(database),
                ControlledItemTypeIds = new HashSet<string>(
                    database.ExecuteSelectCommand(ControlledItemTypesQuery).Enumerate().Select(r => r.GetValue<string>("RELATED_ID")),
                    StringComparer.OrdinalIgnoreCase),
            };
        }
    }
}
