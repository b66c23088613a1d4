/*
 * Lists the MAC policies in the Active state whose AppliedTo entries include the item's type name,
 * as rows of id, name and description. BuildReportSection creates a fresh section on each call. If
 * ApplySectionToReport runs before any build, it sets the report's section to null.
 */
using Aras.IOM;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
  internal class ActiveMacPolicySectionBuilder: IItemAccessReportSectionBuilder
  {
    private readonly IQuery<FindMacPoliciesByStateContext, IReadOnlyCollection<MacPolicy>> _sqlFindMacPoliciesByStateQuery;
    private ActiveMacPolicySection _activeMacPolicySection;

    public ActiveMacPolicySectionBuilder(
      IQuery<FindMacPoliciesByStateContext, IReadOnlyCollection<MacPolicy>> sqlFindMacPoliciesByStateQuery)
    {
      _sqlFindMacPoliciesByStateQuery = sqlFindMacPoliciesByStateQuery;
    }

    public void BuildReportSection(Item item)
    {
      _activeMacPolicySection = new ActiveMacPolicySection();
      // Policies with a null AppliedTo are skipped. The type is matched by exact name against
      // item.getType().
      var policies = _sqlFindMacPoliciesByStateQuery
        .Ask(new FindMacPoliciesByStateContext("Active"))
        .Where(x => x.AppliedTo != null && x.AppliedTo.Any(c => c.Name == item.getType()));

      // The rows are not materialised here. Where and Select run when the section is enumerated,
      // over the policies already returned by Ask.
      _activeMacPolicySection.ItemActiveMacPolicyReportRows = policies.Select(x => new ItemActiveMacPolicyReportRow
      {
        Id = x.Id,
        Name = x.Name,
        Description = x.Description
      });
    }

    public void ApplySectionToReport(ItemAccessReport report)
    {
      report.ActiveMacPolicySection = _activeMacPolicySection;
    }
  }
}
