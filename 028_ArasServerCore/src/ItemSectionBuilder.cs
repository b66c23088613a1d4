/*
 * Fills the report's item section with the item's type label, keyed name and state. It also adds
 * the report identities read from the creator, manager, owner and team properties. Apply writes
 * whatever the last build stored, which is null before any build.
 */
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Extensions;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;
using Aras.IOM;
using Models = Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

namespace Aras.Server.Core
{
  internal class ItemSectionBuilder : IItemAccessReportSectionBuilder
  {
    private readonly ICacheItemType _cacheItemType;
    private Models.ItemSection _itemSection;

    public ItemSectionBuilder(ICacheItemType cacheItemType)
    {
      _cacheItemType = cacheItemType;
    }

    public void BuildReportSection(Item item)
    {
      // The type is looked up by name, using the item's type string.
      ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, item.getType());
      _itemSection = new Models.ItemSection
      {
        ItemTypeLabel = itemTypeInfo.Label,
        ItemName = item.getProperty("keyed_name"),
        State = item.getProperty("state"),
        Creator = item.GetReportIdentity("created_by_id"),
        Manager = item.GetReportIdentity("managed_by_id"),
        Owner = item.GetReportIdentity("owned_by_id"),
        Team = item.GetReportIdentity("team_id")
      };
    }

    public void ApplySectionToReport(Models.ItemAccessReport report)
    {
      report.ItemSection = _itemSection;
    }
  }
}
