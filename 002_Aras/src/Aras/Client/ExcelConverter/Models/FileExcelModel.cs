/*
 * Plain data shapes for a worksheet. A titled sheet holds cells that are placed by column and row
 * index. Each cell carries a text value, a style with colors, alignment and bold, and a type
 * string. Per-column settings give each column index a width.
 */
using System.Collections.Generic;

namespace Aras.Client.ExcelConverter.Models
{
    public class WorksheetCellStyle
    {
        public string BackgroundColor { get; set; }

        public string Color { get; set; }

        public string TextAlign { get; set; }

        public bool Bold { get; set; }
    }

    public class WorksheetCell
    {
        public int ColumnIndex { get; set; }

        public int RowIndex { get; set; }

        public string Value { get; set; }

        public WorksheetCellStyle Style { get; set; }

        public string Type { get; set; }
    }

    public class WorksheetColumnSetting
    {
        public int ColumnIndex { get; set; }

        public int Width { get; set; }
    }

    public class Worksheet
    {
        public string Title { get; set; }

        public IEnumerable<WorksheetCell> WorksheetCells { get; set; }

        public IEnumerable<WorksheetColumnSetting> ColumnsSettings { get; set; }
    }
}
