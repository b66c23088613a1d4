/*
 * Result types of an export. ExportViewData holds one SpreadsheetData per view plus the Excel
 * export settings. Each SpreadsheetData pairs a view's column groups with its grid rows and view
 * id. ExcelExportSettings carries a template file id, per-sheet settings such as first row, header
 * skipping and style use, and free-form custom properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aras.Cmf.Publishing.Core
{
    public class ExportViewData
    {
        /// <summary>
        /// The constructor is internal, so only this assembly creates instances, as
        /// DocumentEditorBase does after building all views.
        /// </summary>
        internal ExportViewData(Collection<SpreadsheetData> spreadsheetData)
        {
            this.SpreadsheetData = spreadsheetData;
        }

        public Collection<SpreadsheetData> SpreadsheetData { get; }

        public ExcelExportSettings ExcelExportSettings { get; set; }
    }

    public class SpreadsheetExportSetting
    {
        public string SpreadsheetName { get; set; }
        public int FirstRow { get; set; }
        public bool SkipHeaders { get; set; }
        public bool UseStyles { get; set; }
        public string ViewId { get; set; }
    }

    public class ExcelExportSettings
    {
        /// <summary>
        /// Both collections start empty and have no setters, so callers fill them in place.
        /// </summary>
        public ExcelExportSettings()
        {
            SpreadsheetExportSettings = new Collection<SpreadsheetExportSetting>();
            CustomProperties = new Dictionary<string, string>();
        }

        public string TemplateFileId { get; set; }

        public Collection<SpreadsheetExportSetting> SpreadsheetExportSettings { get; }

        public Dictionary<string, string> CustomProperties { get; }
    }

    public class SpreadsheetData
    {
        public SpreadsheetData(
            ColumnGroupCollection columnGroupCollection,
            Collection<GridDataRow> gridData)
        {
            this.columnGroupCollection = columnGroupCollection;
            this.gridData = gridData;
        }

        public Collection<GridDataRow> gridData { get; }

        public ColumnGroupCollection columnGroupCollection { get; }

        public string ViewId { get; set; }
    }
}
