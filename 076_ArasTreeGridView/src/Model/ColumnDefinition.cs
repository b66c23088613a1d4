#pragma warning disable CA1307 // Specify StringComparison

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.IOM;
using Newtonsoft.Json;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// The model of the column definition which holds all the information of a column to be displayed.
    /// It also has a collection of column mappings which consists the information mapping a column only with a given <see cref="TreeRowDefinition"/>.
    /// </summary>
    public class ColumnDefinition
    {
        /// <summary>
        /// The Innovator item type name from which the <see cref="ColumnDefinition"/> gets created.
        /// </summary>
        public const string ItemTypeName = "rb_ColumnDefinition";

        #region .ctors

        /// <summary>
        /// Constructor only for JSON Converter.
        /// </summary>
        [JsonConstructor]
        private ColumnDefinition()
        {
        }

        /// <summary>
        /// A <see cref="ColumnDefinition"/> ctor which takes an <see cref="Item"/> as a parameter and initializes the object with it.
        /// It also gets all underlying column mappings and it creates new <see cref="ColumnMapping"/> using them and adds to its collection.
        /// </summary>
        /// <param name="itemModel">An <see cref="Item"/> of the Innovator item type "rb_ColumnDefinition"</param>
        public ColumnDefinition(Item itemModel)
        {
            // Fails fast so a missing item is reported as a null argument instead of a null
            // reference from the property reads below.
            if (itemModel == null)
            {
                throw new ArgumentNullException(nameof(itemModel));
            }

            // Text properties are copied as returned by getProperty, so an unset property is
            // stored as whatever the item returns for it and is not turned into an empty string.
            BuilderMethod = itemModel.getProperty("builder_method");
            Header = itemModel.getProperty("header");
            HeaderStyleRefId = itemModel.getProperty("header_style_ref_id");
            Name = itemModel.getProperty("name");
            // Parsed with the invariant culture so the result does not depend on the server
            // locale; a value that is not a whole number makes Convert throw and the whole
            // definition fails to build.
            PositionOrder = Convert.ToInt32(itemModel.getProperty("position_order"), CultureInfo.InvariantCulture);
            SourceId = itemModel.getProperty("source_id");
            StyleRefId = itemModel.getProperty("style_ref_id");
            CellViewType = itemModel.getProperty("cell_view_type");
            Template = itemModel.getProperty("template");
            DataTemplate = itemModel.getProperty("data_template");
            // Same parsing rule as the position order: invariant culture, and text that is not a
            // number throws.
            Width = Convert.ToInt32(itemModel.getProperty("width"), CultureInfo.InvariantCulture);

            // Each related rb_ColumnMapping item becomes one ColumnMapping in item order; with no
            // relationships the list is empty, never null, because GetItemsList returns an empty
            // collection.
            ColumnMappings = Utilities.GetItemsList(itemModel.getRelationships("rb_ColumnMapping")).Select(item => new ColumnMapping(item)).ToList();
        }
        #endregion .ctors

        /// <summary>
        /// A unique identifier of the column definition - the Innovator item ID.
        /// </summary>
        public string SourceId { get; }

        /// <summary>
        /// The unique name to use as a reference for a particular column definition in <see cref="ColumnMapping"/>.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The string which will be displayed as a header of the column in the tree grid view. For example: "Description", "Linked Entity".
        /// </summary>
        public string Header { get; }

        /// <summary>
        /// A reference ID to an Innovator Style item which will give style to the column's header.
        /// </summary>
        public string HeaderStyleRefId { get; }

        /// <summary>
        /// The type of JS CellView class which should be applied in the header and all rows.
        /// </summary>
        public string CellViewType { get; }

        /// <summary>
        /// A named predefined template with placeholders which could be applied to the tree row cells. For example: 'Sprint Summary', 'Item Status', 'Requirements Coverage Status'.
        /// </summary>
        public string Template { get; }

        /// <summary>
        /// A template with <see cref="QueryItemPropertyDefinition"/> contents - placeholders for property values with specific format, which are described in the BNF in <see cref="Model.QueryDefinition.ParseQueryDefinitionXml"/>.
        /// It cannot be used with <see cref="CellViewType"/>. Can be used with the <see cref="Template"/> only as an override.
        /// <br />
        /// It has priority on the <see cref="BuilderMethod"/>.
        /// </summary>
        /// <example>
        /// If the value of item.config_id is 'EE8298000AC14FBA8336B0DDF1902C19' and item.keyed_name is 'Track MMO', then the data_template can be '{0}: {1}'.
        /// After resolving the data template for this item it should be 'EE8298000AC14FBA8336B0DDF1902C19: Track MMO'.
        /// </example>
        public string DataTemplate { get; }

        /// <summary>
        /// It is the name of the defined static in the context item type method.
        /// Calls the static method when the cell value is calculated which is described in the BNF in <see cref="Model.QueryDefinition.ParseQueryDefinitionXml"/>.
        /// <br/>
        /// The method receives <see cref="QueryItemResult"/> the result of the execution of the last query definition item and <see cref="Model.TreeRow"/> which is the containing row.
        /// <br />
        /// The server-side script returns a <see cref="TreeCell"/>.
        /// </summary>
        public string BuilderMethod { get; }

        /// <summary>
        /// A reference ID to an Innovator Style item which will give additional style to the cells of the column.
        /// </summary>
        public string StyleRefId { get; }

        /// <summary>
        /// The width of the column.
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// Specification of the position order of all columns.
        /// </summary>
        public int PositionOrder { get; }

        /// <summary>
        /// A collection of <see cref="ColumnMapping"/> used for making the mapping of a particular <see cref="TreeRowDefinition"/> to <see cref="ColumnDefinition"/>.
        /// </summary>
        public ICollection<ColumnMapping> ColumnMappings { get; }
    }
}
