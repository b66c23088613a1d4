using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;

namespace Aras.TDF.Base
{
    /// <summary>
    /// How many cells beyond itself a merge origin cell spans to the right (Width) and down
    /// (Height).
    /// </summary>
    public class MergeInfo
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    /// <summary>
    /// A table. Its "MergeMatrix" attribute is a JSON array of rows, each an array of cells, where a
    /// merge origin cell holds its MergeInfo and any other cell null; it is read when the table is
    /// built, as rendering removes it.
    /// </summary>
    public class TableDocumentElement : DocumentSchemaElement
    {
        private static readonly MergeInfo NoMerge = new MergeInfo();
        private readonly MergeInfo[][] _mergeMatrix;
        private IList<TableRowDocumentElement> _rows;

        public TableDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
            string mergeMatrix = origin.GetAttribute("MergeMatrix");
            _mergeMatrix = string.IsNullOrEmpty(mergeMatrix) ? new MergeInfo[0][] : JsonConvert.DeserializeObject<MergeInfo[][]>(mergeMatrix);
        }

        public IList<TableRowDocumentElement> Rows => _rows ??= Childs.OfType<TableRowDocumentElement>().ToList();

        public MergeInfo GetMergeInfo(int rowIndex, int columnIndex)
        {
            MergeInfo[] row = rowIndex < _mergeMatrix.Length ? _mergeMatrix[rowIndex] : null;
            return (row != null && columnIndex < row.Length ? row[columnIndex] : null) ?? NoMerge;
        }

        /// <summary>
        /// True when a merge origin above or to the left spans over the cell.
        /// </summary>
        public bool IsCovered(int rowIndex, int columnIndex)
        {
            for (int r = 0; r <= rowIndex; r++)
            {
                for (int c = 0; c <= columnIndex; c++)
                {
                    MergeInfo merge = GetMergeInfo(r, c);
                    if ((r != rowIndex || c != columnIndex) && r + merge.Height >= rowIndex && c + merge.Width >= columnIndex)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public class TableRowDocumentElement : DocumentSchemaElement
    {
        private IList<TableCellDocumentElement> _cells;

        public TableRowDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        public TableDocumentElement Table => Parent as TableDocumentElement;

        public int Index => Table?.Rows.IndexOf(this) ?? 0;

        public IList<TableCellDocumentElement> Cells => _cells ??= Childs.OfType<TableCellDocumentElement>().ToList();
    }

    public class TableCellDocumentElement : DocumentSchemaElement
    {
        public TableCellDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        public TableRowDocumentElement Row => Parent as TableRowDocumentElement;

        public int Index => Row?.Cells.IndexOf(this) ?? 0;

        public MergeInfo MergeInfo => Row?.Table?.GetMergeInfo(Row.Index, Index) ?? new MergeInfo();

        public bool IsMergeOrigin()
        {
            return Row?.Table == null || !Row.Table.IsCovered(Row.Index, Index);
        }
    }
}
