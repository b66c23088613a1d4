using System;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Abstractions.Internal
{
  /// <summary>
  /// Who may take a lifecycle transition.
  /// </summary>
  public static class LifeCycleTransitionInfoExtensions
  {
    /// <summary>
    /// The current user may take the transition when its role is one of the user's identities; when
    /// the role is the system identity Owner or Manager and the item's owner or manager is one of
    /// them; or when the item's team gives one of them the role (every member for the system
    /// identity Team).
    /// </summary>
    public static bool AllowPromote(this LifeCycleTransitionInfo transition, PromoteItemInfo item, ICacheTeam cacheTeam,
      ISecurityPermissions securityPermissions)
    {
      var role = transition.Role;
      if (role == null)
        return false;
      if (securityPermissions.IdentityListHasId(new[] { role.Id }))
        return true;

      if (role.IsSystem && string.Equals(role.Name, "Owner", StringComparison.Ordinal))
        return HasIdentity(item.OwnedById, securityPermissions);
      if (role.IsSystem && string.Equals(role.Name, "Manager", StringComparison.Ordinal))
        return HasIdentity(item.ManagedById, securityPermissions);
      if (string.IsNullOrEmpty(item.TeamId))
        return false;

      var isTeam = role.IsSystem && string.Equals(role.Name, "Team", StringComparison.Ordinal);
      return cacheTeam.GetTeamIdentities(item.TeamId)
        .Where(member => isTeam || string.Equals(member.TeamRole, role.Id, StringComparison.Ordinal))
        .Any(member => HasIdentity(member.RelatedId, securityPermissions));
    }

    private static bool HasIdentity(string identityId, ISecurityPermissions securityPermissions) =>
      !string.IsNullOrEmpty(identityId) && securityPermissions.IdentityListHasId(new[] { identityId });
  }
}
