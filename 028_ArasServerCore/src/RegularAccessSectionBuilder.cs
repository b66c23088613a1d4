/*
 * Collects the non-team accesses of the item's permission for the active permission section. Each
 * access's related identity is resolved from the identity cache. Team identities and the Team
 * system identity are skipped. Ordinary identities each become a row of their own, while system
 * identities are tied to the item's matching creator, manager or owner property.
 */
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Extensions;
using Aras.IOM;
using Models = Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

namespace Aras.Server.Core
{
  using Identity = Models.Identity;
  internal class RegularAccessSectionBuilder : IItemAccessReportSectionBuilder
  {
    private readonly ICachePermissions _cachePermissions;
    private readonly ICacheIdentity _cacheIdentity;
    private IEnumerable<Models.Access> _regularAccesses;
    /// <summary>
    /// Maps the creator, manager and owner system identity ids to the item property that holds the
    /// actual identity.
    /// </summary>
    private readonly Dictionary<string, string> _idToPropDictionary = new Dictionary<string, string>
    {
      {SysIdentities.Creator, "created_by_id"},
      {SysIdentities.Manager, "managed_by_id"},
      {SysIdentities.Owner, "owned_by_id"}
    };

    public RegularAccessSectionBuilder(ICachePermissions cachePermissions, ICacheIdentity cacheIdentity)
    {
      _cacheIdentity = cacheIdentity;
      _cachePermissions = cachePermissions;
    }
    public void BuildReportSection(Item item)
    {
      // Flattens all accesses of the item's permission into one array.
      AccessInfo[] accesses = _cachePermissions.GetPermissionById(item.getProperty("permission_id")).Accesses.Values.SelectMany(a => a).ToArray();
      var models = new List<Models.Access>();
      foreach (AccessInfo access in accesses)
      {
        IdentityInfo identity = _cacheIdentity.GetIdentityInfo(CriteriaType.Id, access.RelatedId, false);
        if (!identity.IsTeam && identity.Id != SysIdentities.Team)
        {
          if (identity.IsSystem)
          {
            _idToPropDictionary.TryGetValue(identity.Id, out string propertyValue);
            Identity reportIdentity = item.GetReportIdentity(propertyValue);
            // A system identity yields a row only when the item's property names someone; for
            // example, an empty managed_by_id drops the Manager access.
            if (!string.IsNullOrEmpty(reportIdentity.Id))
            {
              models.Add(new Models.Access(access, reportIdentity, new Identity(identity, "Identity")));
            }
          }
          else
          {
            models.Add(new Models.Access(access, new Identity(identity, "Identity"), null));
          }
        }
      }

      _regularAccesses = models.OrderBy(a => a.Identity?.Name).ThenBy(a => a.Role?.Name);
    }

    public void ApplySectionToReport(Models.ItemAccessReport report)
    {
      // Writes nothing unless an active permission section already exists on the report.
      if (report.ActivePermissionSection != null)
      {
        report.ActivePermissionSection.SystemAccesses = _regularAccesses;
      }
    }
  }
}
