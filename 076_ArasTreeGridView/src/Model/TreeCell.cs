using Newtonsoft.Json;
using Aras.TreeGridView.Model.CellView;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// A basic tree cell object which is used and connected with source and columns cells and their style definitions.
    /// </summary>
    public class TreeCell
    {
        /// <summary>
        /// Public setter and getter of the value, that is used in cells in call controllers and renderers.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Object where useful data can be stored.
        /// </summary>
        public string DataObject { get; set; }

        /// <summary>
        /// Specification of the setter of a cell.
        /// </summary>
        public bool? IsSetterAllowed { get; set; }
        /// <summary>
        /// Public setter and getter of <see cref="TreeCellStyle"/> which provide deep specification of a tree cell.
        /// </summary>
        public TreeCellStyle Style { get; set; }

        /// <summary>
        /// Public setter and getter of <see cref="Model.CellView.BaseView"/> which provide deep specification of a tree cell view.
        /// </summary>
        public BaseView CellView { get; set; }

        /// <summary>
        /// Provides the path to the icon of the item.
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// Determines whether the referenced item will be loaded when CellView equals 'referencing'.
        /// </summary>
        public bool IsReferencing { get; set; }

        /// <summary>
        /// A basic constructor of class <see cref="TreeRow"/>, where <see cref="TreeCellStyle"/> is set as empty dictionary.
        /// </summary>
        public TreeCell()
        {
            // Style starts as an empty object, never null, so formatters can set Justification
            // without a null check.
            Style = new TreeCellStyle();
        }
    }
}
