using System;
using System.Globalization;
using Aras.IOM;
using Newtonsoft.Json;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// The model of a row type of the view, bound to one query item of the query definition.
    /// In Innovator it is manageable through the item type "rb_TreeRowDefinition".
    /// </summary>
    public class TreeRowDefinition
    {
        public const string ItemTypeName = "rb_TreeRowDefinition";

        /// <summary>
        /// The definition of the root row, which shows no item.
        /// </summary>
        public static readonly TreeRowDefinition Empty = new TreeRowDefinition();

        [JsonConstructor]
        private TreeRowDefinition()
        {
        }

        public TreeRowDefinition(Item itemModel)
        {
            if (itemModel == null)
            {
                throw new ArgumentNullException(nameof(itemModel));
            }

            SourceId = itemModel.getProperty("source_id");
            Name = itemModel.getProperty("name");
            RefId = itemModel.getProperty("ref_id");
            QueryItemRefId = itemModel.getProperty("query_item_ref_id");
        }

        public string SourceId { get; }

        public string Name { get; }

        /// <summary>
        /// The unique ID of the row definition for use by references and column mappings.
        /// </summary>
        public string RefId { get; }

        /// <summary>
        /// The ref ID of the query item whose results are shown in rows of this definition.
        /// </summary>
        public string QueryItemRefId { get; }
    }

    /// <summary>
    /// The model of a reference from a parent row definition (none for top rows) to a child or
    /// joined row definition. In Innovator it is the item type "rb_TreeRowReference".
    /// </summary>
    public class TreeRowReference
    {
        public const string ItemTypeName = "rb_TreeRowReference";

        [JsonConstructor]
        private TreeRowReference()
        {
        }

        public TreeRowReference(Item itemModel)
        {
            if (itemModel == null)
            {
                throw new ArgumentNullException(nameof(itemModel));
            }

            SourceId = itemModel.getProperty("source_id");
            ParentRefId = itemModel.getProperty("parent_ref_id");
            ChildRefId = itemModel.getProperty("child_ref_id");
            ReferenceType = (ReferenceType)Enum.Parse(typeof(ReferenceType), itemModel.getProperty("reference_type", nameof(ReferenceType.Child)), true);
            ViewOrder = Convert.ToInt32(itemModel.getProperty("view_order", "0"), CultureInfo.InvariantCulture);
        }

        public string SourceId { get; }

        public string ParentRefId { get; }

        public string ChildRefId { get; }

        public ReferenceType ReferenceType { get; }

        public int ViewOrder { get; }
    }
}
