/*
 * Builds one report by running each given section builder over the item and then letting it write
 * its section, in the order supplied.
 */
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;
using Models = Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

namespace Aras.Server.Core
{
  internal class ItemAccessReportGenerator : IItemAccessReportGenerator
  {
    public Models.ItemAccessReport GenerateReport(IOM.Item item, IEnumerable<IItemAccessReportSectionBuilder> sectionBuilders)
    {
      Models.ItemAccessReport report = new Models.ItemAccessReport();
      // Build and apply finish per builder before the next starts, so later builders can see
      // sections written earlier.
      foreach (IItemAccessReportSectionBuilder sectionBuilder in sectionBuilders)
      {
        sectionBuilder.BuildReportSection(item);
        sectionBuilder.ApplySectionToReport(report);
      }

      return report;
    }
  }
}
