/*
 * Acts as a composite section. It records the item's permission id and keyed name, then delegates
 * to a regular-access builder and a team-access builder. Applying writes the permission section
 * first, then lets both delegates add theirs, in the same order as the build.
 */
using Aras.IOM;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

namespace Aras.Server.Core
{
  internal class ActivePermissionSectionBuilder : IItemAccessReportSectionBuilder
  {
    private readonly IItemAccessReportSectionBuilder _regularAccessSectionBuilder;
    private readonly IItemAccessReportSectionBuilder _teamAccessSectionBuilder;

    private string _permissionId;
    private string _permissionName;

    public ActivePermissionSectionBuilder(
      IItemAccessReportSectionBuilder regularAccessSectionBuilder,
      IItemAccessReportSectionBuilder teamAccessSectionBuilder)
    {
      _regularAccessSectionBuilder = regularAccessSectionBuilder;
      _teamAccessSectionBuilder = teamAccessSectionBuilder;
    }

    public void BuildReportSection(Item item)
    {
      // Read from the item as passed. A caller that rewrote permission_id in memory therefore sees
      // its substituted permission here.
      _permissionId = item.getProperty("permission_id");
      _permissionName = item.getPropertyAttribute("permission_id", "keyed_name");
      _regularAccessSectionBuilder.BuildReportSection(item);
      _teamAccessSectionBuilder.BuildReportSection(item);
    }

    public void ApplySectionToReport(ItemAccessReport report)
    {
      report.ActivePermissionSection = new ActivePermissionSection
      {
        Id = _permissionId,
        Name = _permissionName
      };

      // The delegates only hold state set by BuildReportSection, so both must have been built
      // before this point.
      _regularAccessSectionBuilder.ApplySectionToReport(report);
      _teamAccessSectionBuilder.ApplySectionToReport(report);
    }
  }
}
