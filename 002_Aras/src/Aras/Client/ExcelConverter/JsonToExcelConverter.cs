/*
 * Converts a list of worksheet models into an Excel workbook written to the supplied stream.
 * Convert first calls TransformData, which groups each sheet's cells by row and column, records
 * each sheet's grid size and builds one shared stylesheet. Each distinct cell style gets one font,
 * one fill and one cell format, keyed by a style hash. Convert then writes every sheet as a full
 * grid, padding gaps with unstyled empty cells and setting column widths. Finally it rewinds the
 * stream to position 0.
 */
using System.Globalization;
using System.Security;
using System.Text.RegularExpressions;
using Aras.Client.ExcelConverter.Models;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.ExcelAc;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using Newtonsoft.Json;

using Column = DocumentFormat.OpenXml.Spreadsheet.Column;
using Columns = DocumentFormat.OpenXml.Spreadsheet.Columns;
using Sheets = DocumentFormat.OpenXml.Spreadsheet.Sheets;
using Worksheet = Aras.Client.ExcelConverter.Models.Worksheet;

namespace Aras.Client.ExcelConverter;

public class JsonToExcelConverter
{
    /// <summary>
    /// Holds one worksheet's accepted cells, keyed by row index and then column index, plus the
    /// grid size that Convert fills out.
    /// </summary>
    internal class PreparedWorksheetData
    {
        public Worksheet Worksheet { get; set; } = default!;

        /// <summary>
        /// One past the highest row index kept, so gaps below it are written as empty rows.
        /// </summary>
        public int RowsCount { get; set; }

        public int ColumnCount { get; set; }

        public Dictionary<int, Dictionary<int, WorksheetCell>> Rows { get; set; } = default!;
    }

    // row and column limits of a spreadsheet worksheet
    private const int MaxRowCount = 1048576;
    private const int MaxColumnCount = 16384;

    private readonly IEnumerable<Worksheet> _worksheets;
    private readonly Stream _stream;

    private List<PreparedWorksheetData> _worksheetsPrepared = default!;

    /// <summary>
    /// Maps a style hash to its 1-based style number, which is the cell format index used as a
    /// cell's StyleIndex; index 0 is the base format.
    /// </summary>
    private Dictionary<string, uint> StyleHashIndexMap { get; set; } = default!;

    private Stylesheet Style { get; set; } = default!;

    public JsonToExcelConverter(IEnumerable<Worksheet> worksheets, Stream stream)
    {
        _worksheets = worksheets;
        _stream = stream;
    }

    // https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.spreadsheet.fonts?view=openxml-2.10.1
    private static List<Font> GetBaseFontFormaters()
    {
        // The single base font is index 0, so generated font n lands at index n.
        var fontList = new List<Font>();


        fontList.Add(
           new Font(
               new FontSize() { Val = 11 },
               new Color() { Rgb = new HexBinaryValue() { Value = "000000" } },
               new FontName() { Val = "Calibri" }));

        return fontList;
    }

    /// <summary>
    /// Not Inportant
    /// https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.spreadsheet.fills?view=openxml-2.10.1#remarks 
    /// </summary>
    /// <returns>List</returns>
    private static List<Fill> GetBaseFillFormaters()
    {
        var fillList = new List<Fill>();

        // default fills
        fillList.Add(new Fill(new PatternFill() { PatternType = PatternValues.None }));
        // Two base fills put generated fill n at index n + 1, which GenerateCellFormater relies
        // on.
        fillList.Add(new Fill(new PatternFill() { PatternType = PatternValues.None }));

        return fillList;
    }

    // https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.spreadsheet.cellformats?view=openxml-2.10.1

    private static List<CellFormat> GetBaseCellFormaters()
    {
        var cellFormatList = new List<CellFormat>();

        // Base format index 0, applied to padding cells that have no source cell.
        cellFormatList.Add(new CellFormat(new Alignment()
        {
            Horizontal = HorizontalAlignmentValues.Left,
            Vertical = VerticalAlignmentValues.Justify,
            WrapText = true
        })
        {
            FontId = 0,
            FillId = 0,
            ApplyFont = true,
        });

        return cellFormatList;
    }

    /// <summary>
    /// Returns the cell value as an OLE Automation date string, or empty when the cell is not a
    /// date; callers treat an empty result as "not a date".
    /// </summary>
    private static string ConvertToExcelDate(WorksheetCell? cell)
    {
        // check if value is NOT of a date type
        if (cell?.Type != "date" || cell.Value is null || cell.Value.Trim().Length == 0)
        {
            return string.Empty;
        }

        // parse DateTime
        var value = cell.Value;
        var culture = CultureInfo.InvariantCulture;
        var requiredFormat = "yyyy-MM-ddTHH:mm:ss";

        // The value must match the format exactly, with no fractional seconds or offset; any other
        // text yields an empty string.
        if (DateTime.TryParseExact(value, requiredFormat, culture, DateTimeStyles.None, out var dateTime))
        {
            return dateTime.ToOADate().ToString(culture);
        }

        return string.Empty;
    }

    /// <summary>
    /// Two cells share a style only if their serialized Style objects match and both are dates or
    /// both are not, since date cells need their own number format.
    /// </summary>
    private static string getStyleHash(WorksheetCell cell)
    {
        var parsedDate = ConvertToExcelDate(cell);
        var typeString = parsedDate.Length > 0 ? "date" : string.Empty;

        return $"{JsonConvert.SerializeObject(cell.Style)} {typeString}";
    }

    /// <summary>
    /// Must run before any sheet is written, because Convert looks up every cell's style number in
    /// StyleHashIndexMap. Style numbers are shared across all worksheets.
    /// </summary>
    private void TransformData()
    {
        StyleHashIndexMap = new Dictionary<string, uint>();

        var fonts = GetBaseFontFormaters();
        var fills = GetBaseFillFormaters();
        var cellFormats = GetBaseCellFormaters();

        _worksheetsPrepared = new List<PreparedWorksheetData>();

        uint styleCounter = 0;

        // process worksheets
        foreach (var worksheet in _worksheets)
        {
            var worksheetData = new PreparedWorksheetData
            {
                Worksheet = worksheet,
                ColumnCount = 0,
                RowsCount = 0,
                Rows = new Dictionary<int, Dictionary<int, WorksheetCell>>()
            };

            // A sheet with no cell list still gets an entry, with zero rows and columns.
            var worksheetCells = worksheet.WorksheetCells ?? new List<WorksheetCell>();

            // process worksheet cells
            foreach (var cell in worksheetCells)
            {
                // cells outside the worksheet grid cannot be represented in a workbook
                if (cell.RowIndex < 0 || cell.RowIndex >= MaxRowCount ||
                    cell.ColumnIndex < 0 || cell.ColumnIndex >= MaxColumnCount)
                {
                    continue;
                }

                var worksheetRowIndex = cell.RowIndex;

                // check if worksheet row is not already added
                if (!worksheetData.Rows.ContainsKey(worksheetRowIndex))
                {
                    worksheetData.Rows[worksheetRowIndex] = new Dictionary<int, WorksheetCell>();
                }

                // Row and column counts track the highest index + 1, for example a lone cell at
                // row 4, column 2 gives 5 rows and 3 columns.
                if (cell.RowIndex + 1 > worksheetData.RowsCount)
                {
                    worksheetData.RowsCount = cell.RowIndex + 1;
                }

                if (cell.ColumnIndex + 1 > worksheetData.ColumnCount)
                {
                    worksheetData.ColumnCount = cell.ColumnIndex + 1;
                }

                // When two cells share a position, the later one replaces the earlier, but its
                // style is still registered below.
                worksheetData.Rows[worksheetRowIndex][cell.ColumnIndex] = cell;

                var styleHash = getStyleHash(cell);

                // check if style hash is already added
                if (!StyleHashIndexMap.ContainsKey(styleHash))
                {
                    // Incrementing before assignment makes the first style number 1, leaving 0 for
                    // the base format.
                    styleCounter++;
                    StyleHashIndexMap[styleHash] = styleCounter;

                    // The three lists grow together, so style n is cell format n, font n and fill
                    // n + 1.
                    fills.Add(GenerateFillFormatter(cell));
                    fonts.Add(GenerateFontFormatter(cell));
                    cellFormats.Add(GenerateCellFormater(cell, styleCounter));
                }
            }

            _worksheetsPrepared.Add(worksheetData);
        }

        // Children follow the stylesheet schema order of fonts, fills, borders, then cell formats.
        // The one border is index 0, which every format uses by default.
        Style = new Stylesheet(
            new Fonts(fonts.ToArray()),
            new Fills(fills.ToArray()),
            GenerateBordersStyles(),
            new CellFormats(cellFormats.ToArray()));
    }

    private static CellFormat GenerateCellFormater(WorksheetCell cell, uint excelStyleIndex)
    {
        // note: stylesheet.CellFormats index should corresponds with excel row style index
        var isDate = ConvertToExcelDate(cell).Length != 0;
        var cellFormat = new CellFormat(new Alignment()
        {
            Horizontal = GetHorizontalAlignment(cell.Style),
            Vertical = VerticalAlignmentValues.Justify,
            WrapText = true
        })
        {
            // For style number 3 this gives font 3 and fill 4, matching the positions built in
            // TransformData.
            FontId = excelStyleIndex,
            FillId = excelStyleIndex + 1,
            ApplyFill = true,
            ApplyFont = true,
        };

        if (isDate)
        {
            cellFormat.ApplyNumberFormat = true;
            // Built-in number format 14 is Excel's short date, so the OA date number shows as a
            // date.
            cellFormat.NumberFormatId = 14;
        }

        return cellFormat;
    }

    private static Fill GenerateFillFormatter(WorksheetCell cell)
    {
        // Only a "#RRGGBB" background gives a solid fill; anything else gives no fill.
        var openXmlColor = ConvertColorIntoOpenXmlFormat(cell.Style?.BackgroundColor);

        if (openXmlColor is not null)
        {
            return new Fill(
                new PatternFill(
                    new ForegroundColor()
                    {
                        Rgb = new HexBinaryValue() { Value = openXmlColor }
                    }
                )
                {
                    PatternType = PatternValues.Solid
                });
        }

        return new Fill(new PatternFill() { PatternType = PatternValues.None });
    }

    private static Font GenerateFontFormatter(WorksheetCell cell)
    {
        var openXmlColor = ConvertColorIntoOpenXmlFormat(cell.Style?.Color);
        // A missing or malformed text color falls back to black.
        var baseColor = openXmlColor ?? "000000";

        if (cell.Style is not null && cell.Style.Bold)
        {
            return new Font(
               new Bold(),
               new FontSize() { Val = 11 },
               new Color() { Rgb = new HexBinaryValue() { Value = baseColor } },
               new FontName() { Val = "Calibri" });
        }

        return new Font(
            new FontSize() { Val = 11 },
            new Color() { Rgb = new HexBinaryValue() { Value = baseColor } },
            new FontName() { Val = "Calibri" });
    }

    /// <summary>
    /// Writes the whole workbook to the stream, building the styles part before any worksheet so
    /// every StyleIndex refers to an existing cell format.
    /// </summary>
    public void Convert()
    {
        using (var document = SpreadsheetDocument.Create(_stream, SpreadsheetDocumentType.Workbook))
        {
            var workbookpart = document.AddWorkbookPart();
            workbookpart.Workbook = new Workbook();

            var sheets = document.WorkbookPart!.Workbook.AppendChild(new Sheets());
            UInt32Value relationalId = 0;

            var stylePart = workbookpart.AddNewPart<WorkbookStylesPart>();

            TransformData();

            stylePart.Stylesheet = Style;
            stylePart.Stylesheet.Save();

            foreach (var worksheetData in _worksheetsPrepared)
            {
                // SheetId is 1 for the first sheet and rises by one per sheet.
                relationalId++;
                var aorksheet = worksheetData.Worksheet;
                var columnCount = worksheetData.ColumnCount;

                var rowsCount = worksheetData.RowsCount;

                var worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
                var worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();
                var sheetData = new SheetData();

                for (var rowIndex = 0; rowIndex < rowsCount; rowIndex++)
                {
                    // Rows with no cells still get a Row filled with empty cells, so each row has
                    // columnCount cells.
                    var rowCells = worksheetData.Rows.ContainsKey(rowIndex) ? worksheetData.Rows[rowIndex] : new Dictionary<int, WorksheetCell>();

                    var row = new Row
                    {
                        // worksheet row index should start from 1
                        RowIndex = (uint)(rowIndex + 1),
                        Height = 18.4,
                        CustomHeight = true
                    };

                    sheetData.Append(row);

                    for (var cellIndex = 0; cellIndex < columnCount; cellIndex++)
                    {
                        var cell = rowCells.ContainsKey(cellIndex) ? rowCells[cellIndex] : null;

                        if (cell is not null)
                        {
                            var hasCellStyle = getStyleHash(cell);
                            // Recomputing the hash gives the same key as TransformData, so the
                            // lookup finds the style number registered for this cell.
                            var excelStyleIndex = StyleHashIndexMap[hasCellStyle];
                            InsertCell(row, cell.ColumnIndex, cell, excelStyleIndex);
                        }
                        else
                        {
                            // Padding cells use format 0 and an empty string value.
                            InsertCell(row, cellIndex, null, 0);
                        }
                    }
                }

                worksheet.AppendChild(sheetData);

                worksheetPart.Worksheet = worksheet;

                var sheet = new Sheet()
                {
                    Id = document.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = relationalId,
                    Name = aorksheet.Title
                };

                sheets.Append(sheet);

                var columns = new Columns();

                for (int i = 0; i < columnCount; i++)
                {
                    var setting = GetColumnSetting(aorksheet, i);
                    // Columns without a setting, or with a width of 5 or less, fall back to 100.
                    var customWidth = 100;

                    if (setting is not null && setting.Width > 5)
                    {
                        customWidth = setting.Width;
                    }

                    // For the default 100 this is ((100 - 12) / 7 + 1) * 1.35, about 18.33
                    // character widths.
                    DoubleValue width = (DoubleValue)((((customWidth - 12) / 7d) + 1d) * 1.35d);

                    columns.Append(new Column
                    {
                        Min = (uint)(i + 1),
                        Max = (uint)(i + 1),
                        Width = width,
                        CustomWidth = true
                    });
                }

                // Columns go in at position 0 because the worksheet schema places column
                // definitions before the sheet data.
                worksheetPart.Worksheet.InsertAt(columns, 0);
            }

            workbookpart.Workbook.Save();
            document.Save();
        }

        // Rewinding lets the caller read the finished workbook from the start.
        _stream.Position = 0;
    }

    private static HorizontalAlignmentValues GetHorizontalAlignment(WorksheetCellStyle? cellStyle)
    {
        // Any value other than "center" or "right", including a null style, aligns left.
        HorizontalAlignmentValues result = cellStyle?.TextAlign switch
        {
            "center" => HorizontalAlignmentValues.Center,
            "right" => HorizontalAlignmentValues.Right,
            "left" => HorizontalAlignmentValues.Left,
            _ => HorizontalAlignmentValues.Left,
        };

        return result;
    }

    /// <summary>
    /// A "number" cell becomes numeric only if it parses as a double in the current culture and has
    /// no surrounding whitespace. Parsed dates are also numeric, and everything else is a string.
    /// </summary>
    private static CellValues GetCellType(WorksheetCell? cell)
    {
        var value = cell?.Value ?? string.Empty;
        var isSting = cell?.Type == "number" && double.TryParse(value, out _);

        if (isSting && value == value.Trim())
        {
            return CellValues.Number;
        }

        var parsedDate = ConvertToExcelDate(cell);

        if (parsedDate.Length != 0)
        {
            return CellValues.Number;
        }

        return CellValues.String;
    }

    private static string? ConvertColorIntoOpenXmlFormat(string? color)
    {
        // Only 7-character strings starting with '#' are accepted; for example "#a1b2c3" becomes
        // "A1B2C3", and anything else gives null.
        if (color is null || color.Length != 7 || !color.StartsWith("#", StringComparison.CurrentCulture))
        {
            return null;
        }

        var culture = CultureInfo.CurrentCulture;
        return color.Replace(
           "#",
           string.Empty,
           StringComparison.CurrentCulture).ToUpper(culture);
    }

    private static Borders GenerateBordersStyles()
    {
        return new Borders(
        new Border(
             new LeftBorder(),
             new RightBorder(),
             new TopBorder(),
             new BottomBorder(),
             new DiagonalBorder()));
    }

    private static WorksheetColumnSetting? GetColumnSetting(Worksheet worksheet, int columnIndex)
    {
        // Returns the first setting for the column, or null when there are no settings or none
        // match.
        return worksheet.ColumnsSettings?.FirstOrDefault(x => x.ColumnIndex == columnIndex);
    }

    /// <summary>
    /// Adds one cell with its reference, style index, value and data type to the row. Convert calls
    /// it in increasing column order, so each row's cells stay sorted.
    /// </summary>
    private static void InsertCell(Row row, int columnIndex, WorksheetCell? cell, UInt32Value excelStyleIndex)
    {
        var originValueString = cell?.Value ?? string.Empty;
        var parsedDate = ConvertToExcelDate(cell);
        string secureValueString = parsedDate.Length != 0 ? parsedDate : Regex.Replace(originValueString, string.Empty, string.Empty, RegexOptions.Compiled);
        var cellType = GetCellType(cell);

        Cell? refCell = null;

        // a cell reference is the column letters then the row number, both counted from 1 (A1, AB2)
        var cellRef = string.Empty;
        // Converts the 0-based column to bijective base 26. For index 27, column 28 gives 'B' from
        // (27 % 26), then column 1 gives 'A', so the result is "AB".
        for (var column = columnIndex + 1; column > 0; column = (column - 1) / 26)
        {
            cellRef = (char)('A' + ((column - 1) % 26)) + cellRef;
        }

        var newCell = new Cell
        {
            CellReference = $"{cellRef}{row.RowIndex}",
            StyleIndex = excelStyleIndex
        };

        row.InsertBefore(newCell, refCell);
        // Preserve keeps leading and trailing spaces in the stored value.
        newCell.CellValue = new CellValue(secureValueString) { Space = SpaceProcessingModeValues.Preserve };
        newCell.DataType = new EnumValue<CellValues>(cellType);
    }
}
