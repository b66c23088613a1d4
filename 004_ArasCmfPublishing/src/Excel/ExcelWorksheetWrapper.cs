/*
 * Wraps one OpenXML worksheet part so callers can address cells by a 1-based column number and a
 * row number. Column numbers are converted to letter names, as in "A", "Z" and "AA". The
 * constructor caches the sheet data and makes sure a columns element exists. The merge-cells
 * element is found or created only on the first merge. Cells are created on demand in reference
 * order and receive string values with a style index.
 */
using System;
using System.Globalization;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Aras.Cmf.Publishing.Excel
{
    internal class ExcelWorksheetWrapper
    {
        /// <summary>
        /// Always non-null after construction; new column definitions are appended here by
        /// AddColumn.
        /// </summary>
        private readonly Columns _columns;
        private readonly SheetData _sheetData;

        /// <summary>
        /// Stays null until the first MergeCells call, so worksheets without merges get no empty
        /// mergeCells element.
        /// </summary>
        private MergeCells _mergeCells;

        public ExcelWorksheetWrapper(WorksheetPart worksheetPart)
        {
            this.Worksheet = worksheetPart.Worksheet;
            // The worksheet must contain SheetData: GetColumnsCollection calls First() on it and
            // throws if none exists.
            this._sheetData = this.Worksheet.GetFirstChild<SheetData>();
            this._columns = GetColumnsCollection(this.Worksheet);
        }

        public Worksheet Worksheet { get; }

        /// <summary>
        /// The schema requires cols to come before sheetData, so a missing Columns element is
        /// inserted just ahead of it.
        /// </summary>
        private static Columns GetColumnsCollection(Worksheet worksheet)
        {
            Columns cols = worksheet.Elements<Columns>().FirstOrDefault();

            if (cols == null)
            {
                cols = new Columns();
                // Insert 'cols' before 'sheetData'
                worksheet.InsertBefore(cols, worksheet.Elements<SheetData>().First());
            }
            return cols;
        }

        /// <summary>
        /// Builds an A1-style range, e.g. ("B", 3, "D", 4) gives "B3:D4", and appends it as one
        /// merged region.
        /// </summary>
        public void MergeCells(string firstColumn, int firstRow, string secondColumn, int secondRow)
        {
            if (_mergeCells == null)
            {
                _mergeCells = GetMergeCells(this.Worksheet);
            }

            _mergeCells.Append(
                new MergeCell
                {
                    Reference = string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2}{3}", firstColumn, firstRow, secondColumn, secondRow)
                }
            );

            // Keeps the count attribute equal to the number of merge entries appended through this
            // wrapper.
            _mergeCells.Count++;
        }

        public void MergeCells(uint firstColumnIndex, int firstRow, uint secondColumnIndex, int secondRow)
        {
            this.MergeCells(GetColumnName(firstColumnIndex), firstRow, GetColumnName(secondColumnIndex), secondRow);
        }

        /// <summary>
        /// Returns the existing MergeCells, or inserts a new one after the later-positioned of the
        /// listed optional elements that is present, falling back to right after SheetData.
        /// </summary>
        private static MergeCells GetMergeCells(Worksheet worksheet)
        {
            MergeCells mergeCells;
            // If MergeCells isn't defined, append a new one
            if (worksheet.Elements<MergeCells>().Any())
            {
                mergeCells = worksheet.Elements<MergeCells>().First();
            }
            else
            {
                mergeCells = new MergeCells { Count = 0 };
                // MergeCells must be after all of the following (optional) items in the schema, if they exist.
                if (worksheet.Elements<CustomSheetView>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<CustomSheetView>().First());
                }
                else if (worksheet.Elements<DataConsolidate>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<DataConsolidate>().First());
                }
                else if (worksheet.Elements<SortState>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SortState>().First());
                }
                else if (worksheet.Elements<AutoFilter>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<AutoFilter>().First());
                }
                else if (worksheet.Elements<Scenarios>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<Scenarios>().First());
                }
                else if (worksheet.Elements<ProtectedRanges>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<ProtectedRanges>().First());
                }
                else if (worksheet.Elements<SheetProtection>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetProtection>().First());
                }
                else if (worksheet.Elements<SheetCalculationProperties>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetCalculationProperties>().First());
                }
                else
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetData>().First());
                }
            }
            return mergeCells;
        }

        /// <summary>
        /// Stores the text directly in the cell value with a String data type, not through the
        /// shared string table.
        /// </summary>
        private static void SetStringCellValue(Cell cell, string value)
        {
            cell.CellValue = new CellValue(value);
            cell.DataType = new EnumValue<CellValues>(CellValues.String);
        }

        /// <summary>
        /// Converts the 1-based column number to letters, e.g. 3 gives "C", then finds or creates
        /// that cell.
        /// </summary>
        public Cell GetCell(uint columnIndex, int rowIndex)
        {
            return GetCell(_sheetData, GetColumnName(columnIndex), rowIndex);
        }

        // Given a column name, a row index,
        // and a SheetData, inserts a cell into the worksheet.
        // If the cell already exists, returns it.
        private static Cell GetCell(SheetData sheetData, string columnName, int rowIndex)
        {
            // E.g. column "C" and row 5 give "C5".
            string cellReference = columnName + rowIndex.ToString(CultureInfo.InvariantCulture);
            var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);

            // If the row does not exist, create it.
            if (row == null)
            {
                // New rows are appended after existing ones, so rows stay in order only when new
                // rows are requested in ascending order.
                row = new Row { RowIndex = (uint)rowIndex };
                sheetData.Append(row);
            }

            // If there is not a cell with the specified column name, insert one.  
            Cell cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference == cellReference);

            if (cell == null)
            {
                cell = new Cell() { CellReference = cellReference };
                // Cells must be in sequential order according to CellReference.
                // Determine where to insert the new cell.
                Cell refCell = row.Elements<Cell>().FirstOrDefault
                    (cell => cell.CellReference.Value.Length > cellReference.Length
                    || (cell.CellReference.Value.Length == cellReference.Length
                    && string.Compare(cell.CellReference.Value, cellReference, StringComparison.OrdinalIgnoreCase) > 0));
                row.InsertBefore(cell, refCell);
            }
            return cell;
        }

        // Given a column ID number, returns an appropriate column name
        // e.g. 1 --> "A", 26 -->"Z", 27 --> "AA"
        private static string GetColumnName(uint columnId)
        {
            // Column numbers are 1-based, so 0 is rejected.
            if (columnId < 1)
            {
                throw new System.ArgumentException("The column # can't be less then 1.");
            }

            // Switches to 0-based so 0..25 map directly onto 'A'..'Z'.
            columnId--;
            if (columnId < 26)
            {
                return ((char)('A' + columnId)).ToString(CultureInfo.InvariantCulture);
            }

            // E.g. 28 becomes 27 after the decrement, giving GetColumnName(1) "A" plus
            // GetColumnName(2) "B", so "AB".
            return GetColumnName(columnId/ 26) + GetColumnName((columnId % 26) + 1);
        }

        /// <summary>
        /// Appends a definition covering just this one column with the given width; calling it
        /// twice for the same index adds two entries.
        /// </summary>
        public void AddColumn(uint columnIndex, int width)
        {
            _columns.Append(new Column
                                {
                                    Min = columnIndex, Max = columnIndex, Width = width
                                });
        }

        /// <summary>
        /// Gets or creates the cell, writes the string, then sets the style index into the
        /// workbook's cell formats.
        /// </summary>
        public void SetCellValue(uint column, int row, string value, uint styleIndex)
        {
            var cell = GetCell(column, row);
            SetStringCellValue(cell, value);
            cell.StyleIndex = styleIndex;
        }
    }
}
