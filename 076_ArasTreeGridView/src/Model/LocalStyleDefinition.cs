using System;
using Aras.IOM;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// The model of the local style definition which holds all the information needed for execution of style-based operations. 
    /// In Innovator it is manageable through a dedicated Innovator item type "rb_LocalStyleDefinition".
    /// </summary>
    public class LocalStyleDefinition
    {
        /// <summary>
        /// The Innovator item type name from which the <see cref="LocalStyleDefinition"/> gets created.
        /// </summary>
        public const string ItemTypeName = "rb_LocalStyleDefinition";

        #region .ctors

        /// <summary>
        /// A <see cref="LocalStyleDefinition"/> ctor which takes an <see cref="Item"/> as a parameter and initializes the object with it.
        /// </summary>
        /// <param name="itemModel">An <see cref="Item"/> of the Innovator item type "rb_LocalStyleDefinition"</param>
        public LocalStyleDefinition(Item itemModel)
        {
            // Fails fast so a missing item is reported as a null argument instead of a null
            // reference from the property reads below.
            if (itemModel == null)
            {
                throw new ArgumentNullException(nameof(itemModel));
            }

            // Stored as text exactly as configured; nothing here checks it against the left,
            // center and right values listed below.
            Justification = itemModel.getProperty("justification");
            SourceId = itemModel.getProperty("source_id");
        }
        #endregion .ctors

        /// <summary>
        /// A unique identifier of the local style definition - the Innovator item ID.
        /// </summary>
        public string SourceId { get; }

        /// <summary>
        /// Controls how cell content is arranged within each cell, if cell content is smaller than the cell.
        /// Valid values are 'left,'center', and 'right'. Left justification will anchor cell contents to the upper-left sides of the cells. 
        /// Center justification will anchor cell contents above the center of the cells. 
        /// Right justification will anchor cell content above the upper-right corner of the cells.
        /// </summary>
        public string Justification { get; }
    }
}
