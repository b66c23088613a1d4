/*
 * Keeps a whole-table snapshot of identities, aliases and memberships in the shared cache under
 * one key, building it from the database when the cache supplies the factory. The CacheDependency
 * attribute ties the entry to the Identity, Alias, Member, User and Team Identity item types
 * listed by GetItemTypeDependencies. GetInstance runs four queries: the distinct team roles, the
 * identities, the aliases with their user's logon flag, and the memberships. Lookups by id and by
 * name are case-insensitive, and a missing identity either throws or returns null as the caller
 * asks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>The identities, aliases and memberships, read whole and dropped when one of them changes.</summary>
    [CacheDependency(CacheSegmentType.Item, typeof(IdentitiesCacheInfo), nameof(IdentitiesCacheInfo.GetItemTypeDependencies))]
    internal class CacheIdentity : ICacheIdentity
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CacheIdentity(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        /// <summary>
        /// Each access goes to the cache with the same key; the factory reads the snapshot from the
        /// database.
        /// </summary>
        private IdentitiesCacheInfo Identities => _cache.CacheDriver(IdentitiesCacheInfo.GetKey(), key => IdentitiesCacheInfo.GetInstance(_database.InnDatabase));

        public IdentityInfo GetIdentityInfo(CriteriaType criteriaType, string criteria, bool safeCheck = false)
        {
            // Read once, so both the map choice and the lookup use one snapshot.
            var identities = Identities;
            // Any criteria type other than Id looks up by name.
            var byCriteria = criteriaType == CriteriaType.Id ? identities.ById : identities.ByName;
            // A null criteria counts as not found instead of reaching TryGetValue.
            if (criteria != null && byCriteria.TryGetValue(criteria, out var identity))
            {
                return identity;
            }

            // With safeCheck a missing identity returns null; otherwise an
            // InnovatorServerException names the criteria.
            return safeCheck ? null : throw new InnovatorServerException("The identity " + criteria + " does not exist.");
        }

        public AliasesInfo GetAliases() => Identities.Aliases;

        public MembersInfo GetMembers() => Identities.Members;
    }

    /// <summary>
    /// Every identity by id and by name, with its Alias and Member relationships. A system identity
    /// stands for an item's creator, owner, manager or team; a team identity is a role of team
    /// members.
    /// </summary>
    [Serializable]
    internal class IdentitiesCacheInfo : ICacheable
    {
        private const string IdentitiesCacheId = "9D1C4B7E2A5F4C8B9E3D6A1F7C2B5E8A";

        public Dictionary<string, IdentityInfo> ById { get; } = new Dictionary<string, IdentityInfo>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, IdentityInfo> ByName { get; } = new Dictionary<string, IdentityInfo>(StringComparer.OrdinalIgnoreCase);

        public AliasesInfo Aliases { get; private set; }

        public MembersInfo Members { get; private set; }

        /// <summary>
        /// Every identity id in the snapshot is reported as a dependency.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => ById.Keys.ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            // Changes to any of these item types are tied to the entry through the fixed id.
            return new CacheItemTypeRegion(new[] { "Identity", "Alias", "Member", "User", "Team Identity" }, IdentitiesCacheId);
        }

        internal static ArrayList GetKey()
        {
            // The key pairs a fixed name with the cache id.
            return new ArrayList { "GetIdentitiesFromCache", IdentitiesCacheId };
        }

        internal static IdentitiesCacheInfo GetInstance(InnovatorDatabase database)
        {
            var info = new IdentitiesCacheInfo();
            var systemIdentities = new[] { SysIdentities.Creator, SysIdentities.Owner, SysIdentities.Manager, SysIdentities.Team };
            // Distinct non-null TEAM_ROLE values; an identity whose id appears among them is
            // marked as a team identity.
            var teamRoles = Rows(database, "SELECT DISTINCT [TEAM_ROLE] FROM " + database.GetTableName("Team Identity") + " WHERE [TEAM_ROLE] IS NOT NULL", rs => rs.GetValue<string>("TEAM_ROLE"))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var identity in Rows(database, "SELECT [ID],[NAME],[KEYED_NAME],[IS_ALIAS] FROM " + database.GetTableName("Identity"), rs => new IdentityInfo
            {
                Id = rs.GetValue<string>("ID"),
                Name = rs.GetValue<string>("NAME"),
                KeyedName = rs.GetValue<string>("KEYED_NAME"),
                IsAlias = rs.GetValue<string>("IS_ALIAS") == "1",
            }))
            {
                // System identities are the fixed creator, owner, manager and team ids, compared
                // case-insensitively.
                identity.IsSystem = systemIdentities.Contains(identity.Id, StringComparer.OrdinalIgnoreCase);
                identity.IsTeam = teamRoles.Contains(identity.Id);
                // Later rows overwrite earlier ones with the same key, so among names equal
                // ignoring case the last identity read wins in ByName.
                info.ById[identity.Id] = identity;
                // An identity with a null name is stored under the empty string.
                info.ByName[identity.Name ?? string.Empty] = identity;
            }

            // The LEFT JOIN keeps aliases whose source is not a user; their LOGON_ENABLED is then
            // null, so IsActive is false.
            info.Aliases = new AliasesInfo(Rows(database, "SELECT a.[ID],a.[SOURCE_ID],a.[RELATED_ID],u.[LOGON_ENABLED] FROM " + database.GetTableName("Alias") + " a LEFT JOIN "
                    + database.GetTableName("User") + " u ON u.[ID]=a.[SOURCE_ID]", rs => new AliasInfo
                {
                    Id = rs.GetValue<string>("ID"),
                    SourceId = rs.GetValue<string>("SOURCE_ID"),
                    RelatedId = rs.GetValue<string>("RELATED_ID"),
                    IsActive = rs.GetValue<string>("LOGON_ENABLED") == "1",
                })
                .GroupBy(alias => alias.RelatedId, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => (IReadOnlyCollection<AliasInfo>)group.ToList(), StringComparer.OrdinalIgnoreCase));

            // Rows with a null RELATED_ID are skipped in SQL; each remaining row is a group and
            // member pair of ids.
            var members = Rows(database, "SELECT [SOURCE_ID],[RELATED_ID] FROM " + database.GetTableName("Member") + " WHERE [RELATED_ID] IS NOT NULL", rs => (Group: rs.GetValue<string>("SOURCE_ID"), Member: rs.GetValue<string>("RELATED_ID")));
            // Two maps from one list: rows (G1,U1), (G1,U2) and (G2,U1) give G1 to [U1,U2] and G2
            // to [U1], and also U1 to [G1,G2] and U2 to [G1].
            info.Members = new MembersInfo(
                members.GroupBy(m => m.Group, m => m.Member, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => (IReadOnlyCollection<string>)g.ToList(), StringComparer.OrdinalIgnoreCase),
                members.GroupBy(m => m.Member, m => m.Group, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => (IReadOnlyCollection<string>)g.ToList(), StringComparer.OrdinalIgnoreCase));
            return info;
        }

        /// <summary>
        /// Reads every row into a list while the data set is open, and the using block disposes it
        /// even when a row reader throws.
        /// </summary>
        private static List<T> Rows<T>(InnovatorDatabase database, string sql, Func<InnovatorDataSet, T> read)
        {
            var rows = new List<T>();
            using (var rs = database.ExecuteSelectCommand(sql))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    rows.Add(read(rs));
                }
            }

            return rows;
        }
    }
}
