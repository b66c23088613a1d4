namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// The class which is used to provide deep specification about a tree cell.
    /// </summary>
    public class TreeCellStyle
    {
        /// <summary>
        /// A public setter and getter of property Justification which controls how cell value is arranged within each cell, if cell value is shorter than the cell.
        /// Valid values are 'left', 'center', and 'right'. Left justification will anchor the cell values to the upper-left side of the cells. 
        /// Center justification will anchor the cell values above the center of the cells. 
        /// Right justification will anchor the cell values above the upper-right corner of the cells.
        /// </summary>
        public string Justification { get; set; }
    }
}
