/*
 * Records the relationship's parent item from its source_id property, taking the parent's keyed
 * name and type from that property's attributes. It also adds a fixed note that Update on the
 * parent enables Delete on this relationship.
 */
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;
using Aras.IOM;
using Models = Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

namespace Aras.Server.Core
{
  internal class SrcAccessInEffectSectionBuilder : IItemAccessReportSectionBuilder
  {
    private Models.SrcAccessInEffectSection _srcAccessInEffectSection;
        
    public void BuildReportSection(Item item)
    {
      _srcAccessInEffectSection = new Models.SrcAccessInEffectSection();
      _srcAccessInEffectSection.ParentItemId = item.getProperty("source_id");
      _srcAccessInEffectSection.ParentItemName = item.getPropertyAttribute("source_id", "keyed_name");
      _srcAccessInEffectSection.ParentItemType = item.getPropertyAttribute("source_id", "type");
      _srcAccessInEffectSection.DisclaimerNote = "\"Update\" Permission on source (Parent) item enables \"Delete\" permission on this Relationship Item";
    }
        
    public void ApplySectionToReport(Models.ItemAccessReport report)
    {
      report.SrcAccessInEffectSection = _srcAccessInEffectSection;
    }
  }
}
