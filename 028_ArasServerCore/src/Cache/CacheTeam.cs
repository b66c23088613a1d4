/*
 * Caches the member list of each team, one entry per team id, read from the Team Identity rows
 * whose SOURCE_ID is that team. GetTeamIdentities returns a new empty list for a null id without
 * touching the cache or the database. Otherwise the cache runs GetInstance on a miss. The entry
 * depends on the Team and Team Identity item types and on the team's own id.
 */
using System;
using System.Collections;

namespace Aras.Server.Core
{
    /// <summary>The members of each team, read from its Team Identity rows and kept until one changes.</summary>
    [CacheDependency(CacheSegmentType.Item, typeof(TeamInfo), nameof(TeamInfo.GetItemTypeDependencies))]
    internal class CacheTeam : ICacheTeam
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CacheTeam(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        public TeamIdentitiesList GetTeamIdentities(string teamId)
        {
            return teamId == null ? new TeamIdentitiesList()
                : _cache.CacheDriver(TeamInfo.GetKey(teamId), key => TeamInfo.GetInstance(teamId, _database.InnDatabase)).Members;
        }
    }

    /// <summary>
    /// One team's members, each built from a related identity id and its team role, in the order
    /// the query returns the rows.
    /// </summary>
    [Serializable]
    internal class TeamInfo : ICacheable
    {
        private string _teamId;

        public TeamIdentitiesList Members { get; } = new TeamIdentitiesList();

        /// <summary>
        /// Only the team id is a dependency, not the member identity ids.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => new[] { _teamId };

        internal static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(new[] { "Team", "Team Identity" });

        internal static ArrayList GetKey(string teamId) => new ArrayList { "GetTeamFromCache", teamId };

        internal static TeamInfo GetInstance(string teamId, InnovatorDatabase database)
        {
            var info = new TeamInfo { _teamId = teamId };
            using var rows = database.ExecuteSelectCommand("SELECT [RELATED_ID],[TEAM_ROLE] FROM " + database.GetTableName("Team Identity")
                + database.GetIsolationLevelSqlHintsForCacheQueries(true) + " WHERE [SOURCE_ID]=@id",
                new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, teamId } });
            // Each row adds one member with no de-duplication, so an identity linked twice appears
            // twice.
            foreach (var row in rows.Enumerate())
            {
                info.Members.Add(new TeamIdentityInfo(row.GetValue<string>("RELATED_ID"), row.GetValue<string>("TEAM_ROLE")));
            }

            return info;
        }
    }
}
