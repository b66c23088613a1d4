/*
 * Describes one spreadsheet column: its id, data type, position, width and default content style.
 */
namespace Aras.Cmf.Publishing.Excel;

using Core;

internal class ColumnDefinition
{
    public string Id { get; set; }

    public string DataType { get; set; }

    public uint ColumnIndex { get; set; }
    
    public int Width { get; set; }
    
    public CmfStyle DefaultContentStyle { get; set; }
}
