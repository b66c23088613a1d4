using System;
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// The model of the local style which holds all the needed information for a particular style and its <see cref="LocalStyleDefinition"/>s.
    /// </summary>
    public class LocalStyle
    {
        /// <summary>
        /// The Innovator item type name from which the <see cref="LocalStyle"/> gets created.
        /// </summary>
        public const string ItemTypeName = "rb_LocalStyle";

        #region .ctors
        /// <summary>
        /// A <see cref="LocalStyle"/> ctor which takes an <see cref="Item"/> as a parameter and initializes the object with it.
        /// It also gets all underlying style definitions and it creates new <see cref="LocalStyleDefinition"/> using them and adds to its collection.
        /// </summary>
        /// <param name="itemModel">An <see cref="Item"/> of the Innovator item type "rb_LocalStyle"</param>
        public LocalStyle(Item itemModel)
        {
            // Fails fast so a missing item is reported as a null argument instead of a null
            // reference from the property reads below.
            if (itemModel == null)
            {
                throw new ArgumentNullException(nameof(itemModel));
            }

            SourceId = itemModel.getProperty("source_id");
            Name = itemModel.getProperty("name");
            RefId = itemModel.getProperty("ref_id");

            // Each related rb_LocalStyleDefinition item becomes one LocalStyleDefinition in item
            // order; with no relationships the list is empty, never null.
            LocalStyleDefinitions = Utilities.GetItemsList(itemModel.getRelationships("rb_LocalStyleDefinition")).Select(item => new LocalStyleDefinition(item)).ToList();
        }
        #endregion .ctors

        /// <summary>
        /// A unique identifier of the local style - the Innovator item ID.
        /// </summary>
        public string SourceId { get; }

        /// <summary>
        /// The unique ID of the style for use by referencing column definitions.
        /// </summary>
        public string RefId { get; }

        /// <summary>
        /// The unique name of the style.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// A collection of <see cref="LocalStyleDefinition"/> used for execution style-based operations.
        /// </summary>
        public ICollection<LocalStyleDefinition> LocalStyleDefinitions { get; }
    }
}
