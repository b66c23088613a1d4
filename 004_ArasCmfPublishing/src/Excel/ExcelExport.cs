/*
 * Writes grid data into an existing Excel workbook on disk, one worksheet per data set that has a
 * matching export setting. Export opens the file and builds one style manager over the workbook
 * stylesheet, shared by every sheet. For each matched data set it finds or creates the named sheet
 * and fills it: optional header rows, column widths, then one spreadsheet row per sub-row, with
 * vertical merges for row spans. Cell styles are layered with MergeStyles, where earlier arguments
 * win. Image cells are downloaded through the vault manager and anchored as pictures sized to the
 * cell area. Custom document properties are then written and the workbook is saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Aras.Cmf.Publishing.Core;
using Aras.ConversionFramework.Utilities;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXml = DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using SixLabors.ImageSharp;

namespace Aras.Cmf.Publishing.Excel
{
    /// <summary>
    /// Holds only the vault manager; every other step is static, so one instance can export several
    /// files in turn.
    /// </summary>
    public class ExcelExport
    {
        /// <summary>
        /// Used only to download files named by image cells before they are embedded.
        /// </summary>
        private readonly VaultManager _vaultManager;
        /// <summary>
        /// Fallback width when a property's initialWidth is missing, unparsable or not positive. It
        /// is divided by 5 for the sheet column and used unchanged for image sizing.
        /// </summary>
        private const int DefaultColumnWidth = 110;
        
        /// <summary>
        /// Pixel height assumed for each spanned row when an image's target box is sized.
        /// </summary>
        private const int DefaultRowHeight = 20;
        
        private const string DefaultBorderColor = "#c0c0c0";
        
        private const string DefaultHeaderBackgroundColor = "#6697d2";
        
        /// <summary>
        /// Built-in fill for the group title row, used only when neither the group nor the
        /// collection sets a colour.
        /// </summary>
        private const string DefaultAdditionalHeaderRowBackagroundColor = "#266cc2";
        
        private const string DefaultHeaderTextColor = "#ffffff";
        
        /// <summary>
        /// Fill for data cells whose sub-row has no entry for the column or holds an empty item.
        /// </summary>
        private const string EmptyCellBackgroundColor = "#eeeeee";
        
        private const int EmuPerInch = 914400;
        
        private const int PixelPerInch = 96;
        
        public ExcelExport(VaultManager vaultManager)
        {
            _vaultManager = vaultManager;
        }
        
        /// <summary>
        /// Returns the part for the sheet whose name matches exactly, or creates a new empty sheet
        /// with that name and returns its part.
        /// </summary>
        private static WorksheetPart GetWorksheetPart(WorkbookPart workbookPart, string sheetName)
        {
            if (workbookPart == null) {
                throw new ArgumentNullException("workbookPart");
            }
            Sheets sheets = workbookPart.Workbook.Sheets;
            Sheet sheet = sheets.Elements<Sheet>().FirstOrDefault<Sheet>((Func<Sheet, bool>)((s) => (s.Name == sheetName)));
            if(sheet == null)
            {
            	// A new part starts with an empty SheetData, so cell writes have a container to go
            	// into.
            	WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
	            worksheetPart.Worksheet = new Worksheet(new OpenXml.OpenXmlElement[] { new SheetData() });
	            // Get available sheet id
	            uint sheetid = sheets.Elements<Sheet>().Any() ? sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1 : 1;

	            // Create sheet
	            sheet = new Sheet()
	            {
	                Name = sheetName,
	                SheetId = sheetid,
	                Id = workbookPart.GetIdOfPart(worksheetPart)
	            };

	            // Appending the Sheet entry registers the new part in the workbook; without it the
	            // part exists but no tab shows it. The new id is the largest existing SheetId plus
	            // one: ids 1 and 3 give 4, and no sheets give 1.
	            sheets.Append(new OpenXml.OpenXmlElement[] { sheet });
            	return worksheetPart;
            }
            return (WorksheetPart)workbookPart.GetPartById(sheet.Id);
        }
        
        /// <summary>
        /// firstRow is the 1-based row where output starts. Header rows, if any, are written there
        /// and push data down by 1 or 2 rows. Each sub-row of each data row then becomes exactly
        /// one spreadsheet row, so a data row with three sub-rows uses three rows.
        /// </summary>
        private void FillWorksheetPart(ExcelWorksheetWrapper worksheet, Collection<GridDataRow> dataRows, int firstRow, ColumnGroupCollection columnGroupCollection, SpreadsheetExportSetting spreadsheetSetting, CmfStyleManager styleManager)
        {
            string str = (!string.IsNullOrEmpty(columnGroupCollection.GridBorderColor)) ? columnGroupCollection.GridBorderColor : DefaultBorderColor;
            // Computed once and reused for every empty cell, so the style manager is asked for
            // this style only once per sheet.
            uint num1 = styleManager.GetStyleIndex(new CmfStyle {
                backgroundColor = EmptyCellBackgroundColor,
                borderColor = str
            });
            if (!spreadsheetSetting.SkipHeaders)
            {
                int num2 = GeneratateHeaders(firstRow, columnGroupCollection, worksheet, styleManager);
                firstRow += num2;
            }
            List<ColumnDefinition> columns;
            // Column indexes come from columnOrder, not from group order, so every data row is
            // written against the same ordered list.
            columns = GetColumnInformation(columnGroupCollection);
            GenerateColumns(worksheet, columns);
            int firstCellRow = firstRow;
            foreach (GridDataRow dataRow in dataRows)
            {
                foreach (SubRowDictionary subRow in dataRow.subrs)
                {
                    foreach (ColumnDefinition column in columns)
                    {
                        TableItemModel tableItemModel;
                        bool flag = subRow.TryGetValue(column.Id, out tableItemModel);
                        uint columnIndex = column.ColumnIndex;
                        if (flag && !tableItemModel.isEmpty)
                        {
                            // A span merges downward from the current row. For example, rowSpan 3
                            // at row 5 merges rows 5 to 7 in this column, and the value goes into
                            // the top cell.
                            if (tableItemModel.rowSpan > 1)
                            {
                                worksheet.MergeCells(columnIndex, firstCellRow, columnIndex, firstCellRow + tableItemModel.rowSpan - 1);
                            }
                            SetValue(worksheet, styleManager, column, firstCellRow, tableItemModel);
                        }
                        else
                        {                          
                            // Missing or empty items still get a styled cell, so gaps show the
                            // grey fill and grid border instead of a blank default cell.
                            worksheet.GetCell(columnIndex, firstCellRow).StyleIndex = num1;
                        }
                    }
                    // The row advances once per sub-row, not once per data row.
                    ++firstCellRow;
                }
            }
        }
        
        /// <summary>
        /// Writes one item into its cell. The item's own style is layered over the column default,
        /// and the column's data type picks both the style index and how the value is stored.
        /// </summary>
        private void SetValue(ExcelWorksheetWrapper worksheet, CmfStyleManager styleManager, ColumnDefinition column, int row, TableItemModel item)
        {
            CmfStyle cmfStyle = MergeStyles(item.cmfStyle, column.DefaultContentStyle);
            uint styleIndex = styleManager.GetStyleIndex(cmfStyle, column.DataType);
            string str1 = item.value;
            Cell cell = worksheet.GetCell(column.ColumnIndex, row);
            switch (column.DataType)
            {
                case "date":
                    // Dates must be in the sortable pattern yyyy-MM-ddTHH:mm:ss, or ParseExact
                    // throws. They are stored as an OLE Automation serial number in invariant
                    // text, so the date-typed style index controls how they look. An empty value
                    // gives an empty cell that still carries the style.
                    string str2 = string.IsNullOrEmpty(str1) ? string.Empty : DateTime.ParseExact(str1, "s", CultureInfo.InvariantCulture).ToOADate().ToString((IFormatProvider)CultureInfo.InvariantCulture);
                    cell.CellValue = new CellValue(str2);
                    cell.StyleIndex = styleIndex;
                    break;
                case "image":
                    if (string.IsNullOrEmpty(item.value))
                        break;
                    // The download result is a dictionary keyed by the requested value, so the
                    // single file is read back by that same key. The image cell itself gets no
                    // value or style index.
                    FileInfo fileInfo = _vaultManager.DownloadFiles((IList<string>) new string[1]{ item.value })[item.value];
                    InsertImage(worksheet.Worksheet, column.ColumnIndex, (uint) row, column.Width, item.rowSpan, fileInfo.FullName);
                    break;
                default:
                    worksheet.SetCellValue(column.ColumnIndex, row, str1, styleIndex);
                    break;
            }
        }
        
        /// <summary>
        /// Integer division by 5 turns the layout width into the sheet column width: 110 gives 22
        /// and 112 also gives 22.
        /// </summary>
        private static void GenerateColumns(ExcelWorksheetWrapper worksheet, List<ColumnDefinition> columns)
        {
            foreach (ColumnDefinition columnDefinition in columns)
            {
                worksheet.AddColumn(columnDefinition.ColumnIndex, columnDefinition.Width / 5);
            }
        }
        
        /// <summary>
        /// Flattens the properties of all groups and sorts them by columnOrder. OrderBy is stable,
        /// so ties keep group order. Consecutive column indexes are then assigned from 1. Header
        /// cells are placed in group-then-property order without sorting, so they line up with
        /// these columns only when columnOrder follows that same order.
        /// </summary>
        private static List<ColumnDefinition> GetColumnInformation(ColumnGroupCollection headers)
        {
            List<DocElementProperty> docElementPropertyList = headers.ColumnGroups.SelectMany<ColumnGroupElement, DocElementProperty>((Func<ColumnGroupElement, IEnumerable<DocElementProperty>>) (header => header.properties)).OrderBy<DocElementProperty, int>((Func<DocElementProperty, int>) (header => header.columnOrder)).ToList<DocElementProperty>();
            uint columnIndex = 1;
            List<ColumnDefinition> columnDefinitionList = new List<ColumnDefinition>();
            string str = !string.IsNullOrEmpty(headers.GridBorderColor) ? headers.GridBorderColor : DefaultBorderColor;
            foreach (DocElementProperty docElementProperty in docElementPropertyList)
            {
                // The column default is the property's content style, with the grid border colour
                // filling in only when the property sets no border colour.
                var column = new ColumnDefinition
                {
                    Id = docElementProperty.id,
                    ColumnIndex = columnIndex,
                    DataType = docElementProperty.dataType,
                    DefaultContentStyle = MergeStyles(docElementProperty.contentStyle, new CmfStyle()
                    {
                        borderColor = str,
                    }),
                    Width = GetColumnWidth(docElementProperty.initialWidth)
                };
                ++columnIndex;
                columnDefinitionList.Add(column);
            }
            return columnDefinitionList;
        }
        
        /// <summary>
        /// Parses with invariant rules and NumberStyles.Any, so "120" gives 120 and "1,000" gives
        /// 1000. Empty text, "abc", "0" and "-5" all fall back to 110.
        /// </summary>
        private static int GetColumnWidth(string initialWidth)
        {
            int result;
            if (!int.TryParse(initialWidth, NumberStyles.Any, CultureInfo.InvariantCulture, out result) || result <= 0)
                result = DefaultColumnWidth;
            return result;
        }
        
        /// <summary>
        /// Writes the header block and returns its height in rows. A single group with no label
        /// gives 1 row with only property labels. Anything else gives 2 rows: group titles above,
        /// merged across each group's properties, and property labels below.
        /// </summary>
        private static int GeneratateHeaders(int firstRow, ColumnGroupCollection headers, ExcelWorksheetWrapper worksheet, CmfStyleManager styleManager)
        {
            uint columnIndex = 1u;
            CmfStyle defaultColumnGroupStyle = headers.DefaultColumnGroupStyle;
            CmfStyle defaultHeaderStyle = headers.DefaultHeaderStyle;
            CmfStyle mockupColumnGroupStyle = new CmfStyle
            {
                backgroundColor = DefaultAdditionalHeaderRowBackagroundColor,
                borderColor = DefaultBorderColor,
                textColor = DefaultHeaderTextColor
            };

            
            
            CmfStyle mockupHeaderStyle = new CmfStyle
            {
                backgroundColor = DefaultHeaderBackgroundColor,
                borderColor = DefaultBorderColor,
                textColor = DefaultHeaderTextColor
            };


            int titleCellRow;
            int contentCellRow;
            int itemsCount;
            // Only the one-group, empty-label case drops the title row. Two groups give a title
            // row even when both labels are empty.
            bool hasSingleGroupWithoutLabel = headers.ColumnGroups.Count == 1 && string.IsNullOrEmpty(headers.ColumnGroups[0].label);
            if (hasSingleGroupWithoutLabel)
            {
                titleCellRow = firstRow;
                contentCellRow = firstRow;
                itemsCount = 1;
            }
            else
            {
                titleCellRow = firstRow;
                contentCellRow = titleCellRow + 1;
                itemsCount = 2;
            }

            foreach (ColumnGroupElement column in headers.ColumnGroups)
            {
                int propertiesCount = column.properties.Count;

                if (!hasSingleGroupWithoutLabel)
                {
                    // Precedence is the group's own style, then the collection default, then the
                    // built-in colours.
                    CmfStyle titleCmfStyle = MergeStyles(column.columnGroupStyle, defaultColumnGroupStyle, mockupColumnGroupStyle);
                    uint titleStyleIndex = styleManager.GetStyleIndex(titleCmfStyle);
                    worksheet.SetCellValue(columnIndex, titleCellRow, column.label, titleStyleIndex);
                    // A group with no properties still writes its title but does not move the
                    // column on, so the next group's title is written into that same cell.
                    if (propertiesCount > 0)
                    {
                        worksheet.MergeCells(columnIndex, titleCellRow, (uint)(columnIndex + propertiesCount - 1), titleCellRow);
                    }
                }

                foreach (DocElementProperty property in column.properties)
                {
                    CmfStyle contentCmfStyle = MergeStyles(property.headerStyle, defaultHeaderStyle, mockupHeaderStyle);
                    uint contentStyleIndex = styleManager.GetStyleIndex(contentCmfStyle);

                    // An empty label falls back to the property name.
                    string label = string.IsNullOrEmpty(property.label) ? property.name : property.label;
                    worksheet.SetCellValue(columnIndex, contentCellRow, label, contentStyleIndex);

                    ++columnIndex;
                }
            }

            return itemsCount;
        }
        
        /// <summary>
        /// Layers styles so that, for each field, the first argument with a non-empty value wins.
        /// It walks from the last argument to the first and lets each non-empty field overwrite.
        /// For example, ({textColor "#ff0000"}, {textColor "#000000", borderColor "#c0c0c0"}) gives
        /// textColor "#ff0000" and borderColor "#c0c0c0". Null arguments are skipped, and if every
        /// argument is null the result is null.
        /// </summary>
        private static CmfStyle MergeStyles(params CmfStyle[] styles)
        {
            CmfStyle result = null;

            for (var i = styles.Length - 1; i > -1; i--)
            {
                var partialStyle = styles[i];
                if (partialStyle is null)
                {
                    continue;
                }

                result = result ?? new CmfStyle();

                if (!string.IsNullOrEmpty(partialStyle.textColor))
                {
                    result.textColor = partialStyle.textColor;
                }

                if (!string.IsNullOrEmpty(partialStyle.backgroundColor))
                {
                    result.backgroundColor = partialStyle.backgroundColor;
                }

                if (!string.IsNullOrEmpty(partialStyle.fontFamily))
                {
                    result.fontFamily = partialStyle.fontFamily;
                }

                if (!string.IsNullOrEmpty(partialStyle.fontSize))
                {
                    result.fontSize = partialStyle.fontSize;
                }

                if (!string.IsNullOrEmpty(partialStyle.fontWeight))
                {
                    result.fontWeight = partialStyle.fontWeight;
                }

                if (!string.IsNullOrEmpty(partialStyle.fontStyle))
                {
                    result.fontStyle = partialStyle.fontStyle;
                }

                if (!string.IsNullOrEmpty(partialStyle.textAlign))
                {
                    result.textAlign = partialStyle.textAlign;
                }

                if (!string.IsNullOrEmpty(partialStyle.textDecoration))
                {
                    result.textDecoration = partialStyle.textDecoration;
                }

                if (!string.IsNullOrEmpty(partialStyle.borderColor))
                {
                    result.borderColor = partialStyle.borderColor;
                }
            }

            return result;
        }
        
        /// <summary>
        /// The file must already exist and hold a workbook with a styles part, because the style
        /// manager is built over its stylesheet. Each data set uses the first setting with the same
        /// ViewId; data sets with no match are skipped. Two settings that name the same sheet write
        /// into one sheet.
        /// </summary>
        public void Export(string fileName, IEnumerable<SpreadsheetData> data, ExcelExportSettings settings)
        {
            if (data == null) {
                throw new ArgumentNullException("data");
            }

            using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Open(fileName, true))
            {
                WorkbookPart workbookPart = spreadsheet.WorkbookPart;
                Workbook workbook = workbookPart.Workbook;
                var stylePart = GetWorkbookStylePart(workbook);
                CmfStyleManager styleManager = new CmfStyleManager(stylePart.Stylesheet);

                foreach (var spreadSheetData in data)
                {
                    SpreadsheetExportSetting setting = settings.SpreadsheetExportSettings.FirstOrDefault<SpreadsheetExportSetting>((Func<SpreadsheetExportSetting, bool>) (setting => setting.ViewId == spreadSheetData.ViewId));
                    if (setting != null)
                    {
                        ExcelWorksheetWrapper wrapper = new ExcelWorksheetWrapper(GetWorksheetPart(workbookPart, setting.SpreadsheetName));
                        FillWorksheetPart(wrapper, spreadSheetData.gridData, setting.FirstRow, spreadSheetData.columnGroupCollection, setting, styleManager);
                    }
                }
                
                // Properties are written after all sheets, inside the same open document, so one
                // save covers both.
                FillCustomProperties(spreadsheet, settings);

                workbook.Save();
            }
        }
        
        /// <summary>
        /// Creates the custom properties part on first use. Each configured key then either updates
        /// the existing property of that name or adds a new one.
        /// </summary>
        private static void FillCustomProperties(SpreadsheetDocument spreadsheet, ExcelExportSettings settings)
        {
            CustomFilePropertiesPart part = spreadsheet.CustomFilePropertiesPart;
            if (part == null) {
                part = spreadsheet.AddNewPart<CustomFilePropertiesPart>();
                part.Properties = new Properties();
            }
            Properties properties = part.Properties;
            foreach (string key in settings.CustomProperties.Keys) {
                SetCustomProperty(properties, key, settings.CustomProperties[key]);
            }
        }
        
        /// <summary>
        /// Scans the existing properties once. If the name matches, the text value is replaced in
        /// place and the method returns. Otherwise the largest PropertyId seen is tracked, with a
        /// floor of 1, and the new property gets that plus one: no properties gives id 2, and ids 2
        /// and 5 give 6.
        /// </summary>
        private static void SetCustomProperty(Properties properties, string name, string value)
        {
            int num = 1;

            foreach (var property in properties)
            {
                // The cast expects every child of Properties to be a custom document property.
                CustomDocumentProperty documentProperty = (CustomDocumentProperty)property;

                if (documentProperty.Name == name)
                {
                    documentProperty.VTLPWSTR = new OpenXml.VariantTypes.VTLPWSTR(value);
                    return;
                }

                num = Math.Max(documentProperty.PropertyId.Value, num);
            }

            properties.Append(new OpenXml.OpenXmlElement[1]
            {
                (OpenXml.OpenXmlElement) new CustomDocumentProperty()
                {
                    // Each custom property carries this fixed format identifier alongside its own
                    // id and name.
                    FormatId = (OpenXml.StringValue) "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}",
                    PropertyId = (OpenXml.Int32Value) (num + 1),
                    Name = (OpenXml.StringValue) name,
                    VTLPWSTR = new OpenXml.VariantTypes.VTLPWSTR(value)
                }
           });
        }
        
        private static WorkbookStylesPart GetWorkbookStylePart(Workbook workbook)
        {
            return workbook.WorkbookPart.WorkbookStylesPart;
        }
        
        /// <summary>
        /// Embeds one picture file and anchors it at the given 1-based cell, sized from the column
        /// width and the number of spanned rows. Only PNG, JPEG and GIF are handled. Any other
        /// extension returns at once, so the cell stays empty.
        /// </summary>
        private static void InsertImage(Worksheet ws, uint startColIndex, uint startRowIndex, int width, int rowSpan, string sImagePath)
        {
            WorksheetPart worksheetPart = ws.WorksheetPart;
            DrawingsPart drawingsPart;
            ImagePart imagePart;
            Xdr.WorksheetDrawing worksheetDrawing;

            PartTypeInfo imageParttype;
            switch (Path.GetExtension(sImagePath).ToUpperInvariant())
            {
                case ".PNG":
                    imageParttype = ImagePartType.Png;
                    break;
                case ".JPG":
                case ".JPEG":
                    imageParttype = ImagePartType.Jpeg;
                    break;
                case ".GIF":
                    imageParttype = ImagePartType.Gif;
                    break;
                default:
                    // this images can't be added to excel
                    return;
            }

            // set up the Images for the Sheet:
            if (worksheetPart.DrawingsPart == null)
            {
                drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
                // For the sheet's first image, the image relationship id is set equal to the id
                // the worksheet uses for the drawings part. The Drawing element added below relies
                // on that equality.
                imagePart = drawingsPart.AddImagePart(imageParttype, worksheetPart.GetIdOfPart(drawingsPart));

                worksheetDrawing = new Xdr.WorksheetDrawing();
            }
            else
            {
                drawingsPart = worksheetPart.DrawingsPart;
                imagePart = drawingsPart.AddImagePart(imageParttype);
                drawingsPart.CreateRelationshipToPart(imagePart);

                worksheetDrawing = drawingsPart.WorksheetDrawing;
            }

            // FeedData copies the file bytes into the package; the stream is closed right after.
            using (FileStream fs = new FileStream(sImagePath, FileMode.Open))
            {
                imagePart.FeedData(fs);
            }

            int picCount = drawingsPart.ImageParts.Count();
            string relationshipId = drawingsPart.GetIdOfPart(imagePart);

            // A count of 1 means this is the sheet's first image, so the worksheet gets its single
            // Drawing element here. Later images reuse the existing drawing.
            if (picCount == 1)
            {
                Drawing drawing = new Drawing();
                drawing.Id = relationshipId;

                ws.Append(drawing);
            }

            Xdr.Picture picture = new Xdr.Picture(new OpenXml.OpenXmlElement[3]
            {
                (OpenXml.OpenXmlElement) new Xdr.NonVisualPictureProperties(new OpenXml.OpenXmlElement[2]
                {
                    (OpenXml.OpenXmlElement) new Xdr.NonVisualDrawingProperties() {
                        // 1024 plus the image count gives each picture on the sheet its own id and
                        // name: the third image is 1027, "Picture 3".
                        Id = (uint) (1024 + picCount),
                        Name = "Picture " + picCount.ToString((IFormatProvider) CultureInfo.InvariantCulture),
                        Description = string.Empty
                    },
                    (OpenXml.OpenXmlElement) new Xdr.NonVisualPictureDrawingProperties(new OpenXml.OpenXmlElement[1]
                    {
                        (OpenXml.OpenXmlElement) new A.PictureLocks() {
                            NoChangeAspect = true
                        }
                    })
                }),
                (OpenXml.OpenXmlElement) new Xdr.BlipFill(new OpenXml.OpenXmlElement[3]
                {
                    (OpenXml.OpenXmlElement) new A.Blip() {
                        Embed = relationshipId,
                        CompressionState = A.BlipCompressionValues.Print
                    },
                    (OpenXml.OpenXmlElement) new A.SourceRectangle(),
                    (OpenXml.OpenXmlElement) new A.Stretch(new OpenXml.OpenXmlElement[1] {
                        (OpenXml.OpenXmlElement) new A.FillRectangle()
                    })
                }),
                (OpenXml.OpenXmlElement) new Xdr.ShapeProperties(new OpenXml.OpenXmlElement[3]
                {
                    GetTransform2D(sImagePath),
                    (OpenXml.OpenXmlElement) new A.PresetGeometry() {
                        Preset = ((A.ShapeTypeValues) A.ShapeTypeValues.Rectangle),
                        AdjustValueList = new A.AdjustValueList()
                    },
                    (OpenXml.OpenXmlElement) new A.NoFill()
                })
            });
            // These extents are the image's natural size in EMU, computed from its pixel size and
            // resolution.
            A.Extents extents = picture.ShapeProperties.Transform2D.Extents;

            // The target box is the column width turned into pixels and then EMU, by the row span
            // times 20 pixels. Width 110 gives 149 pixels, or 1,419,225 EMU. rowSpan 2 gives 40
            // pixels, or 381,000 EMU. The transformer's offsets and size then place the picture
            // inside that box.
            TransformInfo transform = ImageTransformer.Transform(PixelsToEmu(WidthToPixels(width)), PixelsToEmu(rowSpan * ExcelExport.DefaultRowHeight), (int) extents.Cx.Value, (int) extents.Cy.Value);
            worksheetDrawing.Append(new OpenXml.OpenXmlElement[1]
            {
                ExcelExport.GetOneCellAnchor(startRowIndex - 1U, startColIndex - 1U, picture, transform)
            });
            // Saving writes the drawing XML into the drawings part. For the first image, this is
            // what attaches the new WorksheetDrawing.
            worksheetDrawing.Save(drawingsPart);
        }
        
        /// <summary>
        /// Converts pixel size to EMU using the image's own resolution: EMU per pixel is 914400
        /// divided by dpi, truncated to a whole number. A 200-pixel width at 96 dpi gives 9525 per
        /// pixel, or 1,905,000 EMU.
        /// </summary>
        private static A.Transform2D GetTransform2D(string sImagePath)
        {
            using (Image image = Image.Load(sImagePath))
            {
                // 914400 EMUs per inch
                long imageWidthRelatedToResolution = image.Width * (long)(914400 / image.Metadata.HorizontalResolution);
                long imageHeightRelatedToResolution = image.Height * (long)(914400 / image.Metadata.VerticalResolution);

                return new A.Transform2D()
                {
                    Offset = new A.Offset() { X = 0L, Y = 0L },
                    Extents = new A.Extents()
                    {
                        Cx = imageWidthRelatedToResolution,
                        Cy = imageHeightRelatedToResolution
                    }
                };
            }
        }
        
        /// <summary>
        /// A one-cell anchor ties the picture's top-left corner to the cell plus an offset, while
        /// Extent fixes its size in EMU.
        /// </summary>
        private static Xdr.OneCellAnchor GetOneCellAnchor(uint startRowIndex, uint startColumnIndex, Xdr.Picture picture, TransformInfo transform)
        {
            return new Xdr.OneCellAnchor(
                new Xdr.FromMarker(
                    new Xdr.ColumnId() { Text = startColumnIndex.ToString((IFormatProvider)CultureInfo.InvariantCulture) },
                    new Xdr.ColumnOffset() { Text = transform.OffsetX.ToString(CultureInfo.InvariantCulture) },
                    new Xdr.RowId() { Text = startRowIndex.ToString((IFormatProvider)CultureInfo.InvariantCulture) },
                    new Xdr.RowOffset() { Text = transform.OffsetY.ToString(CultureInfo.InvariantCulture) }),
                new Xdr.Extent() { Cx = transform.Size.X, Cy = transform.Size.Y },
                picture,
                new Xdr.ClientData());
        }
        
        /// <summary>
        /// Turns a layout width into approximate pixels as width × 1.28 + 7.8, rounded by
        /// Convert.ToInt32: 110 gives 148.6, which rounds to 149.
        /// </summary>
        private static int WidthToPixels(int columnWidth)
        {
            return Convert.ToInt32((double) columnWidth * 1.28 + 7.8);
        }
        
        /// <summary>
        /// Uses 9525 EMU per pixel, which is 914400 EMU per inch divided by 96 pixels per inch.
        /// </summary>
        private static long PixelsToEmu(long pixels)
        {
            return 9525L * pixels;
        }
    }
}
