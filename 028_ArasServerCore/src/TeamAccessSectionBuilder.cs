/*
 * Builds the team rows of the active permission section from the item's team. Each team member is
 * resolved from the identity cache. A member gets the access matching its team role, or the
 * permission's Team access when it has no role. Rows are sorted by role and then identity, and the
 * Team access itself, if present, is placed first.
 */
using System.Collections.Generic;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;
using Aras.IOM;
using Models = Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;


namespace Aras.Server.Core
{
  using Identity = Models.Identity;
  internal class TeamAccessSectionBuilder : IItemAccessReportSectionBuilder
  {
    private readonly ICachePermissions _cachePermissions;
    private readonly ICacheIdentity _cacheIdentity;
    private readonly ICacheTeam _cacheTeam;
    private IEnumerable<Models.Access> _teamAccesses;

    public TeamAccessSectionBuilder(ICachePermissions cachePermissions, ICacheIdentity cacheIdentity, ICacheTeam cacheTeam)
    {
      _cachePermissions = cachePermissions;
      _cacheIdentity = cacheIdentity;
      _cacheTeam = cacheTeam;
    }

    public void BuildReportSection(Item item)
    {
      string teamId = item.getProperty("team_id");
      // An item with no team leaves the section null rather than empty.
      if (teamId == null)
      {
        _teamAccesses = null;
        return;
      }
      
      var models = new List<Models.Access>();

      AccessInfo[] accesses = _cachePermissions.GetPermissionById(item.getProperty("permission_id")).Accesses.Values.SelectMany(a => a).ToArray();

      // This is the permission's access granted to the Team system identity, if any; it is used
      // for members without a role and for the leading row.
      AccessInfo teamAccess = accesses.FirstOrDefault(a => a.RelatedId == SysIdentities.Team);
      foreach (TeamIdentityInfo teamIdentityInfo in _cacheTeam.GetTeamIdentities(teamId))
      {
        IdentityInfo identity = _cacheIdentity.GetIdentityInfo(CriteriaType.Id, teamIdentityInfo.RelatedId, false);
        if (string.IsNullOrEmpty(teamIdentityInfo.TeamRole) && teamAccess != null)
        {
          models.Add(new Models.Access(teamAccess, new Identity(identity, "Identity"), null));
        }
        else
        {
          // A member whose role has no access in the permission gets no row; for example, a member
          // with role R appears only if some access targets R.
          AccessInfo roleAccess = accesses.FirstOrDefault(a => a.RelatedId == teamIdentityInfo.TeamRole);
          if (roleAccess != null)
          {
            IdentityInfo roleIdentity = _cacheIdentity.GetIdentityInfo(CriteriaType.Id, teamIdentityInfo.TeamRole, false);
            models.Add(new Models.Access(roleAccess, new Identity(identity, "Identity"), new Identity(roleIdentity, "Identity")));
          }
        }
      }
      models = models.OrderBy(a => a.Role?.Name).ThenBy(a => a.Identity?.Name).ToList();

      if (teamAccess != null)
      {
        IdentityInfo teamIdentity = _cacheIdentity.GetIdentityInfo(CriteriaType.Id, SysIdentities.Team, false);
        Models.Access access = new Models.Access(teamAccess, null, new Identity(teamIdentity, "Identity"));
        // This row is inserted after sorting so that the Team row stays first.
        models.Insert(0, access);
      }

      _teamAccesses = models;
    }

    public void ApplySectionToReport(Models.ItemAccessReport report)
    {
      // Like the regular builder, this writes only when an active permission section already
      // exists.
      if (report.ActivePermissionSection != null)
      {
        report.ActivePermissionSection.TeamAccesses = _teamAccesses;
      }
    }
  }
}
