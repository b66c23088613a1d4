/*
 * Renders table cells as HTML td elements and handles merged cells. A cell is rendered only when
 * it is a merge origin or is not a table cell at all, so cells covered by a merge produce no td.
 * The origin's td gets colspan and rowspan from its merge extent. Its content is the child content
 * of every cell in the merged area, written row by row into that one td.
 */
using Aras.TDF.Base;
using System.Globalization;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class TableCellHtmlElementRenderer : HtmlElementRenderer
    {
        #region Constants

        private readonly string baseCssClass = "ArasTableCellElement";

        #endregion

        #region Constructors

        public TableCellHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods

        protected override string GetClassString(XmlNode targetNode)
        {
            return string.Concat(base.GetClassString(targetNode), " ", baseCssClass);
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                writer.WriteStartElement("td");
                RenderAttributes(targetNode, writer);
            }
        }

        public override void RenderElement(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            TableCellDocumentElement cell = schemaNode as TableCellDocumentElement;
            //Render cell only if it is origin cell or is not related to table
            if (cell == null || cell.IsMergeOrigin())
            {
                base.RenderElement(schemaNode, writer);
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("td");
                RenderAttributes(schemaNode, writer);
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                TableCellDocumentElement cell = schemaNode as TableCellDocumentElement;
                if (cell != null)
                {
                    // Width and Height count the extra cells beyond the origin. A Width of 2
                    // covers three columns and writes colspan="3"; a Width of 0 writes no colspan.
                    if (cell.MergeInfo.Width > 0)
                        writer.WriteAttributeString("colspan", (cell.MergeInfo.Width + 1).ToString(CultureInfo.InvariantCulture));
                    if (cell.MergeInfo.Height > 0)
                        writer.WriteAttributeString("rowspan", (cell.MergeInfo.Height + 1).ToString(CultureInfo.InvariantCulture));
                }
                base.RenderAttributes(schemaNode, writer);
            }
        }

        protected override void RenderChildsContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            TableCellDocumentElement cell = schemaNode as TableCellDocumentElement;
            if (cell != null && cell.Row != null)
            {
                TableRowDocumentElement row = cell.Row;
                TableDocumentElement table = row.Table;
                //Calculate needed table area
                int columnIndex = cell.Index;
                // End indexes are inclusive. A cell at column 1 with Width 2 gathers columns 1, 2
                // and 3.
                int columnEndIndex = columnIndex + cell.MergeInfo.Width;
                int rowIndex = row.Index;
                int rowEndIndex = rowIndex + cell.MergeInfo.Height;
                if (table != null)
                {
                    // Cells are visited row by row and left to right, starting with the origin
                    // itself, so merged content appears in that order inside the single td.
                    for (int tableRowIndex = rowIndex; tableRowIndex <= rowEndIndex; tableRowIndex++)
                    {
                        row = table.Rows[tableRowIndex];
                        for (int tableColumnIndex = columnIndex; tableColumnIndex <= columnEndIndex; tableColumnIndex++)
                        {
                            TableCellDocumentElement processedCell = row.Cells[tableColumnIndex];
                            base.RenderChildsContent(processedCell, writer);
                        }
                    }
                }
                else
                {
                    // Without a table, only the current row's cells across the merge width are
                    // gathered, and Height is not used.
                    for (int tableColumnIndex = columnIndex; tableColumnIndex <= columnEndIndex; tableColumnIndex++)
                    {
                        TableCellDocumentElement processedCell = row.Cells[tableColumnIndex];
                        base.RenderChildsContent(processedCell, writer);
                    }
                }
            }
            else
            {
                // A non-cell node, or a cell with no row, renders only its own children.
                base.RenderChildsContent(schemaNode, writer);
            }
        }


        #endregion
    }
}
