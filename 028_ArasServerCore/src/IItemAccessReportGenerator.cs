/*
 * Section builders first build their part from an item and then apply it to a report. The factory
 * picks the builders for an item, and the generator takes that item with those builders to produce
 * one ItemAccessReport.
 */
using Aras.IOM;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// Generates ItemAccessReport.
    /// Aggregates report sections and combines them into one report.
    /// </summary>
    internal interface IItemAccessReportGenerator
    {
        ItemAccessReport GenerateReport(Item item, IEnumerable<IItemAccessReportSectionBuilder> sectionBuilders);
    }

    internal interface IItemAccessReportSectionBuilder
    {
        void BuildReportSection(Item item);

        void ApplySectionToReport(ItemAccessReport report);
    }

    internal interface IItemAccessReportSectionBuilderFactory
    {
        IEnumerable<IItemAccessReportSectionBuilder> GetItemAccessReportSectionBuildersByItem(Item item);
    }
}
