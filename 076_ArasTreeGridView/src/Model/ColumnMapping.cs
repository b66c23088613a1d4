using System;
using Aras.IOM;
using Newtonsoft.Json;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// The model of the column mapping which holds the mapping of a column for all rows based on referenced <see cref="TreeRowReference"/>.
    /// In Innovator it is manageable through a dedicated Innovator item type "rb_ColumnMapping".
    /// </summary>
    public class ColumnMapping
    {
        /// <summary>
        /// The Innovator item type name from which the <see cref="ColumnMapping"/> gets created.
        /// </summary>
        public const string ItemTypeName = "rb_ColumnMapping";

        #region .ctors

        /// <summary>
        /// Constructor only for JSON Converter.
        /// </summary>
        [JsonConstructor]
        private ColumnMapping()
        {
        }

        /// <summary>
        /// A <see cref="ColumnMapping"/> ctor which takes an <see cref="Item"/> as a parameter and initializes the object with it.
        /// </summary>
        /// <param name="itemModel">An <see cref="Item"/> of the Innovator item type "rb_ColumnMapping"</param>
        public ColumnMapping(Item itemModel)
        {
            // Fails fast so a missing item is reported as a null argument instead of a null
            // reference from the property reads below.
            if (itemModel == null)
            {
                throw new ArgumentNullException(nameof(itemModel));
            }

            BuilderMethod = itemModel.getProperty("builder_method");
            CellViewType = itemModel.getProperty("cell_view_type");
            SourceId = itemModel.getProperty("source_id");
            Template = itemModel.getProperty("template");
            DataTemplate = itemModel.getProperty("data_template");
            TreeRowRefId = itemModel.getProperty("tree_row_ref_id");
            // The flag is read as text because the property may be missing and a bool cannot say
            // so.
            string isSetterAllowedString = itemModel.getProperty("is_setter_allowed");
            // Absent means unspecified, so IsSetterAllowed stays null and later code can tell "not
            // configured" apart from false.
            if (isSetterAllowedString != null)
            {
                // Only the exact text "1" counts as true; any other present value, such as "0" or
                // "true", gives false.
                IsSetterAllowed = isSetterAllowedString == "1";
            }
        }
        #endregion .ctors

        /// <summary>
        /// A unique identifier of the column mapping - the Innovator item ID.
        /// </summary>
        [JsonProperty]
        public string SourceId { get; private set; }

        /// <summary>
        /// A reference ID to an Innovator <see cref="TreeRowDefinition"/>.
        /// </summary>
        [JsonProperty]
        public string TreeRowRefId { get; private set; }

        /// <summary>
        /// The type of JS CellView class which should be applied in the header and all rows.
        /// </summary>
        [JsonProperty]
        public string CellViewType { get; private set; }

        /// <summary>
        /// A predefined template with placeholders which could be applied to the tree row cells.
        /// </summary>
        [JsonProperty]
        public string Template { get; private set; }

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
        [JsonProperty]
        public string DataTemplate { get; private set; }

        /// <summary>
        /// Switch used for the property <see cref="TreeCell.IsSetterAllowed"/> of all cells under this rows for the related column.
        /// It defines whether the value of the particular cell can be set - if the value of the property <see cref="TreeCell.Value"/> can be changed.
        /// </summary>
        [JsonProperty]
        public bool? IsSetterAllowed { get; private set; }

        /// <summary>
        /// It is the name of the defined static in the context item type method.
        /// Calls the static method when the cell value is calculated which is described in the BNF in <see cref="Model.QueryDefinition.ParseQueryDefinitionXml"/>.
        /// <br/>
        /// The method receives <see cref="QueryItemResult"/> the result of the execution of the last query definition item and <see cref="Model.TreeRow"/> which is the containing row.
        /// <br />
        /// The server-side script returns a <see cref="TreeCell"/>.
        /// </summary>
        [JsonProperty]
        public string BuilderMethod { get; private set; }
    }
}
